/*
 * Builds script tree nodes for a web tree control, either from an ITEM XML element or from
 * explicit values, and writes them back as ITEM elements. The XML constructor first chains to the
 * value constructor with defaults, then overwrites fields from whichever attributes are present.
 * Both constructors take icons from the passed parent node when none is given, and take the depth
 * from the shared ScriptTreeContent when none is given. ScriptTreeContent also supplies the
 * BlankURL marker and the HTML reload used by the Url setter. The serializer leaves out attributes
 * that hold their default values, and the XML constructor restores those defaults when the
 * attributes are missing.
 */
using System;
using System.Collections;
using System.Text;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.Setup;
using System.Xml;
using Welririx.Core.Business;

namespace Welririx.CRM.CallCentre
{
	/// <summary>
	/// Sorts by NodeDepth alone, so nodes at the same depth compare as equal.
	/// </summary>
	public class ScriptTreeNode : Welririx.UI.Web.Controls.TreeNodeWeb, System.IComparable
	{
		#region NODE_ATTRIBUTE constants

		public const string NODE_ATTRIBUTE_NAME = "Name";
		public const string NODE_ATTRIBUTE_MESSAGE_URL = "MessageURL";
		public const string NODE_ATTRIBUTE_TREE_ICON = "TreeIcon";
		public const string NODE_ATTRIBUTE_LINK_TEXT = "LinkText";
		public const string NODE_ATTRIBUTE_PROBLEM_CODE = "ProblemCode";
		public const string NODE_ATTRIBUTE_URL_TYPE = "UrlType";
		public const string NODE_ATTRIBUTE_IS_INITIALLY_EXPANDED = "IsInitiallyExpanded";
		public const string NODE_ATTRIBUTE_ACCESS_ID = "AccessID";

		#endregion

		#region NODE_ constants

		public const string NODE_NAME = "ITEM";

		#endregion

		#region Private constants

		private const string ICON_DEFAULT_NAME = "default";
		/// <summary>
		/// Extra indentation for opening tags only. A node at depth 0 gets 3 tabs before its
		/// opening tag and 1 tab before its closing tag.
		/// </summary>
		private const int m_XmlNodeDepth = 2;

		#endregion
		
		#region Private variables

		private string m_Url = "";
		private string m_LinkText = "";
		private string m_Name = "";
		private int m_ProblemCodeKey;
		private string m_IconName = "";
		/// <summary>
		/// Fixed at construction: an explicit depth, or the content's CurrentNodeDepth when -1 is
		/// passed. It has no setter.
		/// </summary>
		private int m_NodeDepth;
		private ScriptTreeContent m_Content;
		private ScriptURLType m_UrlType = ScriptURLType.URL;
		private string problemCode = "";
		private int m_AccessID;
		private bool m_IsEndNode = true;
		private ArrayList m_Parents = new ArrayList();
		private bool m_IsFiltered;

		#endregion

		#region Public properties

		/// <summary>
		/// Copies the depth and parent, and copies the context menu again through the constructor,
		/// so each menu command carries the clone's own NodeId. ProblemCode and AccessID are set
		/// afterwards because no constructor takes them. A Parent that is not a ScriptTreeNode
		/// fails the cast.
		/// </summary>
		public ScriptTreeNode CloneWithoutChildren()
		{
			ScriptTreeNode result = new ScriptTreeNode(this.Content, this.Name, this.UrlType, this.Url, this.IconName, this.LinkText, this.ProblemCodeKey, this.IsInitiallyExpanded, this.ContextMenu, this.NodeDepth, (ScriptTreeNode)this.Parent);
			result.ProblemCode = this.ProblemCode;
			result.AccessID = this.AccessID;
			return result;
		}
		
		/// <summary>
		/// Throws if o is null or is not a ScriptTreeNode.
		/// </summary>
		public int CompareTo(object o)
		{
			ScriptTreeNode node = (ScriptTreeNode)o;
			
			return this.NodeDepth.CompareTo(node.NodeDepth);
		}
		

		
		public string Url
		{
			get { return m_Url; }
			// The field is stored before the reload. The reload only happens when UrlType is
			// already File, so setting UrlType after Url skips it.
			set {
					m_Url = value;
			
					//Want to ensure we loop up to date HTML if it is html.
					if(this.UrlType == ScriptURLType.File) m_Content.LoadHTML();
				}
		}

		public ScriptTreeContent Content
		{
			get { return m_Content; }
		}
		
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public string IconName
		{
			get { return m_IconName; }
			set { m_IconName = value; }
		}
		
		public string LinkText
		{
			get { return m_LinkText; }
			set { m_LinkText = value; }
		}
		
		public int NodeDepth
		{
			get { return m_NodeDepth; }
		}

		public int ProblemCodeKey
		{
			get { return m_ProblemCodeKey; }
			set { m_ProblemCodeKey = value; }
		}

		public string ProblemCode
		{
			get { return this.problemCode; }
			set { this.problemCode = value; }
		}

		public ScriptURLType UrlType
		{
			get { return m_UrlType; }
			set { m_UrlType = value; }
		}

		public int AccessID
		{
			get { return m_AccessID; }
			set { m_AccessID = value; }
		}

		public bool IsEndNode
		{
			get { return m_IsEndNode; }
			set { m_IsEndNode = value; }
		}

		public ArrayList Parents
		{
			get { return m_Parents; }
		}
		
		/// <summary>
		/// A Tree script node can be filtered if it is not yet initialized but empty nodes for some reason will not be parents of any
		/// nodes after being filtered.
		/// </summary>
		public bool IsFiltered
		{
			get { return this.m_IsFiltered; }
			set { this.m_IsFiltered = value; }
		}
		
		#endregion
		
		#region Public methods
		
		/// <summary>
		/// Produces an element with no children between its opening and closing tags.
		/// </summary>
		public string ToXmlString()
		{
			return this.ToXmlOpeningTag() + this.ToXmlClosingTag();
		}
		
		/// <summary>
		/// Always writes Name, IsInitiallyExpanded and UrlType. The other attributes appear only
		/// when they differ from what the XML constructor would default them to.
		/// </summary>
		public string ToXmlOpeningTag()
		{
			StringBuilder result = new System.Text.StringBuilder();
			for(int i = 0;i <= this.m_NodeDepth + m_XmlNodeDepth;i++)
			{
				result.Append("\t");  //Tabbing the code for readability
			}
			result.Append("<"+NODE_NAME);
			
			//required:
			result.Append(" "+NODE_ATTRIBUTE_NAME+"="+'"'+XmlUtils.XmlEscapeString(this.m_Name)+'"');
			// Written as True or False, which bool.Parse reads back.
			result.Append(" "+NODE_ATTRIBUTE_IS_INITIALLY_EXPANDED+"="+'"'+this.IsInitiallyExpanded.ToString()+'"');
			
			//optional
			if(this.m_LinkText != "")
				result.Append(" "+NODE_ATTRIBUTE_LINK_TEXT+"="+'"'+XmlUtils.XmlEscapeString(this.m_LinkText)+'"');
			// A node whose URL equals BlankURL writes no MessageURL. On load the missing attribute
			// becomes BlankURL again.
			if(this.m_Url != this.m_Content.BlankURL)
				result.Append(" "+NODE_ATTRIBUTE_MESSAGE_URL+"="+'"'+XmlUtils.XmlEscapeString(this.m_Url)+'"');
			// UrlType saved regardless on state
			result.Append(" "+NODE_ATTRIBUTE_URL_TYPE+"="+'"'+this.m_UrlType+'"');
			if(!string.IsNullOrWhiteSpace(this.problemCode))
				result.Append(" "+NODE_ATTRIBUTE_PROBLEM_CODE+"="+'"'+XmlUtils.XmlEscapeString(this.problemCode)+'"');
			
			// Save the icon if it isn't default, and it is either not a child of another node
			// (so not Default), or the icon is different from the parent.
			if(this.IconName.ToUpper() != ICON_DEFAULT_NAME.ToUpper())
			{
				// The default-name check ignores case. A root node writes its icon when IconUrl is
				// non-empty. A child writes it only when its IconUrl differs from its parent's,
				// because a child with no TreeIcon attribute inherits the parent's icon on load.
				if((this.ParentNode == null && this.IconUrl != "" ) || 
					(this.ParentNode != null && this.IconUrl != this.ParentNode.IconUrl))
				{
					result.Append(" "+NODE_ATTRIBUTE_TREE_ICON+"="+'"'+this.m_IconName+'"');
				}
			}
			
			//Do not store the default access
			if (this.AccessID != 0)
				result.Append(" "+NODE_ATTRIBUTE_ACCESS_ID+"="+'"'+this.AccessID+'"');
				
			result.Append(">");
			
			return result.ToString();
		}
			
		/// <summary>
		/// Indents by depth + 1 tabs, without the extra opening-tag offset.
		/// </summary>
		public string ToXmlClosingTag()
		{
			StringBuilder result = new System.Text.StringBuilder();
			for(int i = 0;i <= this.m_NodeDepth;i++)
			{
				result.Append("\t");  //Tabbing the code for readability
			}
			result.Append("</"+NODE_NAME+">");
			
			return result.ToString();
		}

		#endregion

		/// <summary>
		/// Uses an empty context menu.
		/// </summary>
		public ScriptTreeNode (System.Xml.XmlNode theXmlNode, ScriptTreeContent content, ScriptTreeNode parentNode) : this(theXmlNode,content,new MenuCommandCollection(),parentNode)
		{
		}
		/// <summary>
		/// Chains with a depth of -1, so the depth comes from content.CurrentNodeDepth. A missing
		/// Name attribute throws at the Name read. Malformed IsInitiallyExpanded, UrlType or
		/// AccessID values throw from bool.Parse, Enum.Parse and int.Parse.
		/// </summary>
		public ScriptTreeNode (System.Xml.XmlNode theXmlNode, ScriptTreeContent content, MenuCommandCollection contextMenu, ScriptTreeNode parentNode) : this(content,"",ScriptURLType.URL,"","","",0,false,contextMenu,parentNode)
		{
			//Remember to keep this constructor pretty much up to date with the one below.
			
			if(theXmlNode.Attributes[NODE_ATTRIBUTE_IS_INITIALLY_EXPANDED] != null)
				this.IsInitiallyExpanded = bool.Parse(theXmlNode.Attributes[NODE_ATTRIBUTE_IS_INITIALLY_EXPANDED].Value);
			else
				this.IsInitiallyExpanded = false;
			
			if(theXmlNode.Attributes[NODE_ATTRIBUTE_LINK_TEXT] != null)
				this.m_LinkText = theXmlNode.Attributes[NODE_ATTRIBUTE_LINK_TEXT].Value;
			else
				this.m_LinkText="";
			
			this.m_Name = theXmlNode.Attributes[NODE_ATTRIBUTE_NAME].Value;
			this.DisplayText = this.m_Name;
			
			if(theXmlNode.Attributes[NODE_ATTRIBUTE_PROBLEM_CODE] != null) {
				this.problemCode = theXmlNode.Attributes[NODE_ATTRIBUTE_PROBLEM_CODE].Value;
				
				// Load the key from the code if we can.
				if(!string.IsNullOrWhiteSpace(problemCode))
				{
					// Looks up the request type by its code. If the lookup fails, ProblemCodeKey
					// keeps the 0 set by the chained constructor.
					IServiceRequestType component = ServerApplication.NewComponent<IServiceRequestType>();
					component.RequestType = problemCode;
					Result r = component.LoadByID();
					if(r.IsSuccess) this.m_ProblemCodeKey = component.RequestTypeKey;
				}
			} else 
			{
				this.problemCode = "";
				this.m_ProblemCodeKey = 0;
			}
			
			if(theXmlNode.Attributes[NODE_ATTRIBUTE_MESSAGE_URL] != null)
				this.m_Url = theXmlNode.Attributes[NODE_ATTRIBUTE_MESSAGE_URL].Value;
			else
				this.m_Url = this.m_Content.BlankURL;
				
			if(theXmlNode.Attributes[NODE_ATTRIBUTE_URL_TYPE] != null)
				this.m_UrlType = (ScriptURLType)Enum.Parse(typeof(ScriptURLType),theXmlNode.Attributes[NODE_ATTRIBUTE_URL_TYPE].Value);
			else
				this.m_UrlType = ScriptURLType.URL;
				
			// Track the icon for saving.
			if(theXmlNode.Attributes[NODE_ATTRIBUTE_TREE_ICON] != null && theXmlNode.Attributes[NODE_ATTRIBUTE_TREE_ICON].Value != "")
			{
				// The icon comes from the attribute if it is non-empty, else from the parent's
				// icon, else the default name is used for both the name and the URL.
				this.m_IconName = theXmlNode.Attributes[NODE_ATTRIBUTE_TREE_ICON].Value;
				this.IconUrl = this.m_IconName;
			}
			else if(parentNode != null && parentNode.IconUrl != "")
			{
				this.m_IconName = parentNode.IconName;
				this.IconUrl = parentNode.IconUrl;
			}
			else
			{
				this.IconName = ICON_DEFAULT_NAME;
				this.IconUrl = ICON_DEFAULT_NAME;
			}
			
			// If specified, track the tree node security level.
			if(theXmlNode.Attributes[NODE_ATTRIBUTE_ACCESS_ID] != null && theXmlNode.Attributes[NODE_ATTRIBUTE_ACCESS_ID].Value != "")
			{
				// Left at 0 when the attribute is absent or empty, and 0 is never written back
				// out.
				this.AccessID = int.Parse(theXmlNode.Attributes[NODE_ATTRIBUTE_ACCESS_ID].Value);
			}
		}
		public ScriptTreeNode (ScriptTreeContent content, string name, ScriptURLType urlType, string messageUrl, string icon, string linkText, int problemCodeKey, bool isInitiallyExpanded, MenuCommandCollection contextMenu, ScriptTreeNode parentNode) : this(content, name, urlType,messageUrl,icon,linkText,problemCodeKey, isInitiallyExpanded, contextMenu, -1, parentNode)
		{
		}
		/// <summary>
		/// Assigns through the IsInitiallyExpanded and IconName properties rather than their
		/// backing fields.
		/// </summary>
		public ScriptTreeNode(ScriptTreeContent content, string name, ScriptURLType urlType, string messageUrl, string icon, string linkText, int problemCodeKey, bool isInitiallyExpanded, MenuCommandCollection contextMenu, int nodeDepth, ScriptTreeNode parentNode)
		{
			//Remember to keep this constructor very much consistent  with the main one above.
			this.m_Content = content;

			//Set booleans via their properties, the properties might do stuff on setting...
			this.IsInitiallyExpanded = isInitiallyExpanded;
			// Takes the node's id from the base NodeId, which the context menu copies below also
			// use.
			this.ID = NodeId;
			this.m_LinkText = linkText;
			this.DisplayText = name;
			this.m_Name = name;
			this.m_ProblemCodeKey = problemCodeKey;
			// -1 is the marker for taking the depth from the content's current depth.
			if(nodeDepth != -1)
			{
				this.m_NodeDepth = nodeDepth;
			}
			else
			{
				this.m_NodeDepth = this.m_Content.CurrentNodeDepth;
			}

			// Both a null URL and an empty URL become BlankURL, so serialization omits them.
			if(messageUrl != null && messageUrl != "")
			{
				this.m_Url = messageUrl;
			}
			else
			{
				this.m_Url = content.BlankURL;
			}
			
			this.m_UrlType = urlType;
			
			// Are icons loaded in?
			if(icon != null && icon != "")
			{
				this.m_IconName = icon;
				this.IconUrl = icon;
			}
			else if(parentNode != null && parentNode.IconUrl != "")
			{
				this.m_IconName = parentNode.IconName;
				this.IconUrl = parentNode.IconUrl;
			}
			else
			{
				this.IconName = ICON_DEFAULT_NAME;
				this.IconUrl = ICON_DEFAULT_NAME;
			}
			// Builds new MenuCommand objects instead of sharing the passed ones, so each copy
			// carries this node's NodeId as its rule parameter.
			foreach(MenuCommand curMenuCommand in contextMenu)
			{
				MenuCommand newMenuCommand = new MenuCommand(curMenuCommand.DisplayText, curMenuCommand.ServerRule);
				newMenuCommand.ServerRuleParameter = this.NodeId;
				
				this.ContextMenu.Add(newMenuCommand);
			}
		}
	}
}
