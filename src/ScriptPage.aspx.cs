using System.Data.SqlClient;
using System;
using System.Collections;
using Welririx.UI.Web.Controls;

namespace Welririx.CRM.CallCentre
{
	/// <summary>
	/// Summary description for ScriptPage.
	/// </summary>
	public class ScriptPage : System.Web.UI.UserControl
	{
		protected Label ScriptLink2;
		protected Label ScriptLink3;
		protected Label ScriptLink4;
		protected Label ScriptLink5;
		protected Label ScriptLink6;
		protected Label ScriptLink7;
		protected Label ScriptLink8;
		protected GroupBox gbScript;
		protected TextTemplate ttScriptLinks;
		protected HTMLComments htScriptContent;
		protected Label ScriptLink9;


		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}

	/// <summary>
	/// RecursiveIndexer allows the creation of a hashtable of many levels deep.
	/// </summary>
	/// <remarks>
	/// This class, although clever, is not a standard indexer.
	/// For example to set a key to a value, we expect to use
	///		myHashtable.Add(key,value); 
	/// but in this class it is 
	///		Index(key,value);
	/// </remarks>
	/// <example>
	/// Example 1.
	/// RecursiveIndexer indexer = new RecursiveIndexer();
	/// 
	/// // The area first:
	/// indexer.Index("1", new Hashtable());
	/// Hashtable highLevelTable = (Hashtable)indexer["1"];
	/// // Now it's reference is indexed, set the value:
	/// indexer.AddToHashtable(highLevelTable,"key1",true);
	/// 
	/// Example 2.
	///		.....
	///		Hashtable top = new Hashtable();
	///		top.Add("top", "top value");
	///		indexer.Index("1", top);
	/// 
	///		// Add another item at a lower level:
	///		Hashtable middleLevel = new Hashtable();
	///		middleLevel.Add("mid","mid value");
	///		indexer.AddToHashtable(top,"2","my middle value");
	///		
	///		// Track new table with key "2":
	///		indexer.Index("2",middleLevel);
	///		
	///		// Low level:
	///		Hashtable lowLevel = new Hashtable();
	///		indexer.AddtoHashtable(middleLevel,"low","low level dude!");
	/// </example>
	public class RecursiveIndexer
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public RecursiveIndexer()
		{
		}

		/// <summary>
		/// Track objects with a unique key.
		/// </summary>
		/// <param name="key">The unique key to refer to this object</param>
		/// <param name="value">The object value</param>
		public void Index(object key, object value)
		{
			m_IndexTable.Add(key, value);
		}
		
		/// <summary>
		/// Add the key to the parent hash table and track.
		/// </summary>
		/// <param name="parent">Hashtable to attach this key and value to.</param>
		/// <param name="key">The key.</param>
		/// <param name="value">The object value</param>
		public void AddToHashtable(Hashtable parent, object key, object value)
		{
			m_IndexTable.Add(key, value);
			parent.Add(key,value);
		}

		/// <summary>
		/// Set the key and value for a parent array of objects.
		/// </summary>
		/// <param name="parent">The array put this key and value onto.</param>
		/// <param name="position">The position in the array to put it.</param>
		/// <param name="key">The key that stores this value.</param>
		/// <param name="value">The value to store and track.</param>
		public void SetArrayElement(object[] parent, int position, object key, object value)
		{
			m_IndexTable.Add(key, value);
			parent[position]=value;
		}
		
		/// <summary>
		/// Add the value to the parent Tree Node Web Collection.
		/// </summary>
		/// <param name="parent">The collection.</param>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void AddToTreeNodeWebCollection(TreeNodeWebCollection parent, object key, object value)
		{
			m_IndexTable.Add(key,value);
			parent.Add((ScriptTreeNode)value);
		}
		
		/// <summary>
		/// Change the key, we might do this in specific circumstances,e.g. keys will map fields so
		/// we might want a better way to track them.
		/// </summary>
		/// <param name="oldKey">The existing key.</param>
		/// <param name="newKey">The new key.</param>
		public void ChangeKey(object oldKey, object newKey)
		{
			object tmpValue = m_IndexTable[oldKey];
			m_IndexTable.Remove(oldKey);
			m_IndexTable.Add(newKey,tmpValue);
		}

		/// <summary>
		/// Return the hashtable the class uses to track keys and values.
		/// </summary>
		public Hashtable IndexedTable
		{
			get
			{
				return m_IndexTable;
			}
		}
		
		/// <summary>
		/// Get the value associated with the given key.
		/// </summary>
		public object this[object key]
		{
			get
			{
				return m_IndexTable[key];
			}
		}
		
		private Hashtable m_IndexTable = new Hashtable();
	}
}
