namespace Welririx.CRM.CallCentre
{
	/// <summary>
	/// The IScriptTreeContent interface defines the set of
	/// members that must be available in order for a provided object to be
	/// accepted as a valid argument for display by the CallCentreScriptTreeApplet.
	/// </summary>
	public interface IScriptTreeContent
	{
		// ************************************
		// Properties - Informational
		// ************************************
		/// <summary>
		/// Returns the IDs of the link nodes at the same list depth
		/// as the node that is currently being viewed.
		/// </summary>
		string[] LinkNodeIDs { get; }

		/// <summary>
		/// Returns the text values of the link nodes at the same list depth
		/// as the node that is currently being viewed.
		/// </summary>
		string[] LinkNodeTextValues { get; }

		/// <summary>
		/// Returns the image path of the edit button graphic if one is to be used to
		/// denote nodes at the same depth that are available to view.
		/// </summary>
		string ImagePath { get; }

		// ************************************
		// Methods
		// ************************************
		/// <summary>
		/// Method to set the property that determines which node is
		/// currently being viewed in the tree hierarchy.
		/// </summary>
		/// <param name="ID">ID of the node that is to be set as the 
		/// currently viewed node.</param>
		void SetCurrentNode( string ID );

		// ************************************
		// Used for generation of popup tree - Optional
		// ************************************
		/// <summary>
		/// Returns the depth of the deepest element encountered in the tree hierarchy.
		/// </summary>
		int DeepestNodeDepth { get; }

		/// <summary>
		/// Returns the largest element encountered in the link node collection.
		/// </summary>
		int LargestLinkListNodeCount { get; }

		/// <summary>
		/// Returns the URL of the blank image to be used where image data is required.
		/// </summary>
		string BlankURL { get; }

		/// <summary>
		/// Returns the ScriptTreeNode object referencing the node that is currently 
		/// being viewed.
		/// </summary>
		ScriptTreeNode CurrentNode { get; }

		/// <summary>
		/// Returns the current XML HTML script referencing the data loaded in.
		/// </summary>
		string CurrentHTMLScript { get; }

		/// <summary>
		/// Returns the root node in which all other subnodes are child nodes.
		/// </summary>
		ScriptTreeNode RootNode { get; }

		/// <summary>
		/// Method to genereate a string containing the XML formatted node data.
		/// </summary>
		/// <returns></returns>
		string ToXmlString();

		/// <summary>
		/// Method to retrieve the ScriptTreeNode object for a given node ID.
		/// </summary>
		/// <param name="TreeNodeID">ID of the node that is desired.</param>
		/// <returns></returns>
		ScriptTreeNode GetNode( string TreeNodeID );
	}
}
