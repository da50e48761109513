namespace Welririx.CRM.CallCentre
{
	/// <summary>
	/// The ProblemLookupMethod enumerated data type defines what
	/// type of selection control is to be generated for the 
	/// CallCentreScriptMaintenanceApplet's XmlNodeViewer widget.
	/// </summary>
	public enum ProblemLookupMethod
	{ 
		/// <summary>
		/// Specifies that the collection of selectable options is to be
		///generated as a tree selection control which allows the user to
		///browse the contained options.
		/// </summary>
		Tree = 0, 
		/// <summary>
		/// Specifies that the collection of selectable options is
		///to be generated as a dropdown selection control.
		/// </summary>
		DropDownBox = 1 
	};

	/// <summary>
	/// ScriptURLType enumerated data type defines what
	/// value type (i.e. file, URL etc) is to be supplied to an instance
	/// of the ScriptTreeNode struct, when used to define a
	/// node in a script's hierarchy.
	/// </summary>
	public enum ScriptURLType
	{
		/// <summary>
		///Specifies that the supplied URL value is a location
		///on the current file system.
		/// </summary>
		File,
		/// <summary>
		///Specifies that the value supplied is a URL
		///hypertext reference.
		/// </summary>
		URL
	};
}
