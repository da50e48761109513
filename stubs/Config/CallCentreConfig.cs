// Stand-in for the platform: the configuration store (ConfigContext, editable configs) and the call
// centre configuration, read from and written to the module's <name>.config XML file in the web root.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.CallCentre;

namespace Welririx.Core
{
    public static partial class ServerApplication
    {
        /// <summary>The configuration context of the web root for the current culture.</summary>
        public static ConfigContext ConfigContext
        {
            get { return new ConfigContext(Path, CultureInfo.CurrentCulture, ConfigurationInfo.Instance); }
        }
    }
}

namespace Welririx.Core.ConfigurationNew
{
    public class ConfigurationInfo
    {
        public static readonly ConfigurationInfo Instance = new ConfigurationInfo();
    }

    public class ConfigContext
    {
        private readonly string m_Path;

        public ConfigContext(string path, CultureInfo culture, ConfigurationInfo info)
        {
            m_Path = path;
        }

        /// <summary>Loads the configuration named <paramref name="name"/> from the file name.config in the context's path.</summary>
        public IEditableConfig GetConfig(string name)
        {
            string fileName = System.IO.Path.Combine(m_Path, name + ".config");
            XmlDocument document = new XmlDocument();
            document.Load(fileName);
            if (name == "CallCentre") return new CallCentreConfig(document, fileName);
            return new EditableConfig(document, fileName);
        }
    }

    public interface IEditableElement
    {
        string OuterXml { get; }
        string TagName { get; }
        IEnumerable<IEditableElement> Children { get; }
        void RemoveChild(IEditableElement child);
    }

    public interface IEditableConfig
    {
        IEditableElement RootElement { get; }
        IEditableConfig CreateWritableClone();
        void SaveAndCombineChanges(string comment);
    }

    /// <summary>An element of a configuration document.</summary>
    public class EditableElement : IEditableElement
    {
        public EditableElement(XmlElement element) { Element = element; }

        public XmlElement Element { get; private set; }

        public string OuterXml { get { return Element.OuterXml; } }

        public string TagName { get { return Element.Name; } }

        public IEnumerable<IEditableElement> Children
        {
            get { return Element.ChildNodes.OfType<XmlElement>().Select(child => new EditableElement(child)).ToList(); }
        }

        public void RemoveChild(IEditableElement child) { Element.RemoveChild(((EditableElement)child).Element); }

        #region Attribute access for the typed configurations

        public string GetString(string attribute) { return Element.GetAttribute(attribute); }

        public void SetString(string attribute, string value) { Element.SetAttribute(attribute, value ?? ""); }

        public int GetInt(string attribute) { int value; return int.TryParse(GetString(attribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0; }

        public void SetInt(string attribute, int value) { SetString(attribute, value.ToString(CultureInfo.InvariantCulture)); }

        public double GetDouble(string attribute) { double value; return double.TryParse(GetString(attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0; }

        public void SetDouble(string attribute, double value) { SetString(attribute, value.ToString(CultureInfo.InvariantCulture)); }

        public bool GetBool(string attribute) { bool value; return bool.TryParse(GetString(attribute), out value) && value; }

        public void SetBool(string attribute, bool value) { SetString(attribute, value.ToString().ToLower()); }

        public T GetEnum<T>(string attribute) where T : struct { T value; return Enum.TryParse(GetString(attribute), out value) ? value : default(T); }

        /// <summary>The child element of that tag name, created when missing.</summary>
        public EditableElement Section(string tagName)
        {
            XmlElement child = Element[tagName] ?? (XmlElement)Element.AppendChild(Element.OwnerDocument.CreateElement(tagName));
            return new EditableElement(child);
        }

        #endregion
    }

    /// <summary>A configuration document and the file it was read from.</summary>
    public class EditableConfig : IEditableConfig
    {
        protected readonly XmlDocument m_Document;
        protected readonly string m_FileName;

        public EditableConfig(XmlDocument document, string fileName)
        {
            m_Document = document;
            m_FileName = fileName;
        }

        public IEditableElement RootElement { get { return Root; } }

        protected EditableElement Root { get { return new EditableElement(m_Document.DocumentElement); } }

        public virtual IEditableConfig CreateWritableClone() { return new EditableConfig((XmlDocument)m_Document.Clone(), m_FileName); }

        /// <summary>Writes the document to its file; the comment is kept on the root element.</summary>
        public void SaveAndCombineChanges(string comment)
        {
            m_Document.DocumentElement.SetAttribute("LastChange", comment ?? "");
            m_Document.Save(m_FileName);
        }
    }
}

namespace Welririx.Core.ConfigurationNew.Derived.CallCentre
{
    /// <summary>The UI section: lookup method, save behaviour, control lists and the drop-down geometry.</summary>
    public class UIConfigElement : EditableElement
    {
        public UIConfigElement(XmlElement element) : base(element) { }

        public CallCentreConfig.ProblemLookupMethod ProblemLookupType
        {
            get { return GetEnum<CallCentreConfig.ProblemLookupMethod>("ProblemLookupType"); }
            set { SetString("ProblemLookupType", value.ToString()); }
        }

        public int ScriptFrameHeight { get { return GetInt("ScriptFrameHeight"); } set { SetInt("ScriptFrameHeight", value); } }

        public bool DisableControlsAfterSave { get { return GetBool("DisableControlsAfterSave"); } set { SetBool("DisableControlsAfterSave", value); } }

        public bool PromptIfAlreadySaved { get { return GetBool("PromptIfAlreadySaved"); } set { SetBool("PromptIfAlreadySaved", value); } }

        public string PromptIfAlreadySavedMessage { get { return GetString("PromptIfAlreadySavedMessage"); } set { SetString("PromptIfAlreadySavedMessage", value); } }

        public string AlwaysEditableControls { get { return GetString("AlwaysEditableControls"); } set { SetString("AlwaysEditableControls", value); } }

        public string AlwaysDisabledControls { get { return GetString("AlwaysDisabledControls"); } set { SetString("AlwaysDisabledControls", value); } }

        public DDBoxConfigElement DDBoxProperties { get { return new DDBoxConfigElement(Section("DDBOX").Element); } }
    }

    /// <summary>The geometry of the problem lookup drop-down boxes.</summary>
    public class DDBoxConfigElement : EditableElement
    {
        public DDBoxConfigElement(XmlElement element) : base(element) { }

        public int Width { get { return GetInt("Width"); } set { SetInt("Width", value); } }

        public int Left { get { return GetInt("Left"); } set { SetInt("Left", value); } }

        public int Top { get { return GetInt("Top"); } set { SetInt("Top", value); } }

        public int Space { get { return GetInt("Space"); } set { SetInt("Space", value); } }

        public string BlankSelectionText { get { return GetString("BlankSelectionText"); } set { SetString("BlankSelectionText", value); } }
    }

    /// <summary>The map drawing section.</summary>
    public class MapDrawingConfigElement : EditableElement
    {
        public MapDrawingConfigElement(XmlElement element) : base(element) { }

        public int DefaultZoomLevel { get { return GetInt("DefaultZoomLevel"); } set { SetInt("DefaultZoomLevel", value); } }

        public bool UseGIS { get { return GetBool("UseGIS"); } set { SetBool("UseGIS", value); } }
    }

    /// <summary>The sections of the configuration; a section missing from the file is null.</summary>
    public class CallCentreConfigSections
    {
        private readonly XmlElement m_Root;

        public CallCentreConfigSections(XmlElement root) { m_Root = root; }

        private EditableElement Find(string tagName) { return m_Root[tagName] == null ? null : new EditableElement(m_Root[tagName]); }

        public EditableElement Formulae { get { return Find("FORMULAE"); } }

        public EditableElement HomePage { get { return Find("HOMEPAGE"); } }

        public EditableElement ScriptNodes { get { return Find("SCRIPTNODES"); } }

        public EditableElement Search { get { return Find("SEARCH"); } }

        public EditableElement UI { get { return Find("UI"); } }

        public EditableElement ScriptPath { get { return Find("SCRIPTPATH"); } }

        public MapDrawingConfigElement MapDrawing { get { return m_Root["MAPDRAWING"] == null ? null : new MapDrawingConfigElement(m_Root["MAPDRAWING"]); } }
    }

    /// <summary>
    /// The call centre configuration: root CONFIG with the sections HOMEPAGE, SCRIPTPATH, SEARCH,
    /// MAPDRAWING, FORMULAE, UI (with DDBOX) and SCRIPTNODES (the script tree's ITEM elements).
    /// </summary>
    public class CallCentreConfig : EditableConfig
    {
        public enum ProblemLookupMethod
        {
            // Declared in this order so that Tree.ToString() gives "Tree" under Mono.
            TreeControl = 0,
            Tree = TreeControl,
            DropDownList = 1,
            TextEntry = 2
        }

        public enum ScriptURLType
        {
            File,
            URL
        }

        public CallCentreConfig(XmlDocument document, string fileName) : base(document, fileName) { }

        public override IEditableConfig CreateWritableClone() { return new CallCentreConfig((XmlDocument)m_Document.Clone(), m_FileName); }

        public CallCentreConfigSections Config { get { return new CallCentreConfigSections(m_Document.DocumentElement); } }

        private EditableElement HomePage { get { return Root.Section("HOMEPAGE"); } }

        private EditableElement ScriptPath { get { return Root.Section("SCRIPTPATH"); } }

        private EditableElement Search { get { return Root.Section("SEARCH"); } }

        private MapDrawingConfigElement MapDrawing { get { return new MapDrawingConfigElement(Root.Section("MAPDRAWING").Element); } }

        private EditableElement Formulae { get { return Root.Section("FORMULAE"); } }

        public UIConfigElement UIProperties { get { return new UIConfigElement(Root.Section("UI").Element); } }

        public DDBoxConfigElement DDBoxProperties { get { return UIProperties.DDBoxProperties; } }

        #region Home page and script path

        public string HomePageUrl { get { return HomePage.GetString("Url"); } set { HomePage.SetString("Url", value); } }

        public ScriptURLType HomePageUrlType { get { return HomePage.GetEnum<ScriptURLType>("UrlType"); } set { HomePage.SetString("UrlType", value.ToString()); } }

        public string ScriptPathPhysicalPath { get { return ScriptPath.GetString("PhysicalPath"); } set { ScriptPath.SetString("PhysicalPath", value); } }

        public string ScriptPathUrlPath { get { return ScriptPath.GetString("UrlPath"); } set { ScriptPath.SetString("UrlPath", value); } }

        #endregion

        #region Search and map

        public double RadiusFromAddress { get { return Search.GetDouble("RadiusFromAddress"); } set { Search.SetDouble("RadiusFromAddress", value); } }

        public double CaseManagementRadiusFromAddress { get { return Search.GetDouble("CaseManagementRadiusFromAddress"); } set { Search.SetDouble("CaseManagementRadiusFromAddress", value); } }

        public double WaterOffRadiusFromAddress { get { return Search.GetDouble("WaterOffRadiusFromAddress"); } set { Search.SetDouble("WaterOffRadiusFromAddress", value); } }

        public int CaseManagementEventHandlerKey { get { return Search.GetInt("CaseManagementEventHandlerKey"); } set { Search.SetInt("CaseManagementEventHandlerKey", value); } }

        public int WaterOffEventHandlerKey { get { return Search.GetInt("WaterOffEventHandlerKey"); } set { Search.SetInt("WaterOffEventHandlerKey", value); } }

        public int HistorySearchEventHandlerKey { get { return Search.GetInt("HistorySearchEventHandlerKey"); } set { Search.SetInt("HistorySearchEventHandlerKey", value); } }

        public int SRExpireDays { get { return Search.GetInt("SRExpireDays"); } set { Search.SetInt("SRExpireDays", value); } }

        public string JobsListExcludedRequestTypes { get { return Search.GetString("JobsListExcludedRequestTypes"); } set { Search.SetString("JobsListExcludedRequestTypes", value); } }

        public void JobsListExcludedRequestTypes_Add(int requestTypeKey) { JobsListExcludedRequestTypes = ListAdd(JobsListExcludedRequestTypes, requestTypeKey.ToString(CultureInfo.InvariantCulture)); }

        public void JobsListExcludedRequestTypes_Remove(int requestTypeKey) { JobsListExcludedRequestTypes = ListRemove(JobsListExcludedRequestTypes, requestTypeKey.ToString(CultureInfo.InvariantCulture)); }

        public int DefaultZoomLevel { get { return MapDrawing.DefaultZoomLevel; } set { MapDrawing.DefaultZoomLevel = value; } }

        #endregion

        #region Formulae

        public int DefaultValueFormulaKey { get { return Formulae.GetInt("DefaultValueFormulaKey"); } set { Formulae.SetInt("DefaultValueFormulaKey", value); } }

        public int OnSavePromptEventKey { get { return Formulae.GetInt("OnSavePromptEventKey"); } set { Formulae.SetInt("OnSavePromptEventKey", value); } }

        public int AddCallEventKey { get { return Formulae.GetInt("AddCallEventKey"); } set { Formulae.SetInt("AddCallEventKey", value); } }

        public int SwitchToDetailFormulaKey { get { return Formulae.GetInt("SwitchToDetailFormulaKey"); } set { Formulae.SetInt("SwitchToDetailFormulaKey", value); } }

        public int PopulateFromAddressFormulaKey { get { return Formulae.GetInt("PopulateFromAddressFormulaKey"); } set { Formulae.SetInt("PopulateFromAddressFormulaKey", value); } }

        public int PopulateFromContactFormulaKey { get { return Formulae.GetInt("PopulateFromContactFormulaKey"); } set { Formulae.SetInt("PopulateFromContactFormulaKey", value); } }

        public int BeforeSaveEventKey { get { return Formulae.GetInt("BeforeSaveEventKey"); } set { Formulae.SetInt("BeforeSaveEventKey", value); } }

        #endregion

        #region UI (stored once, in the UI section)

        public ProblemLookupMethod ProblemLookupType { get { return UIProperties.ProblemLookupType; } set { UIProperties.ProblemLookupType = value; } }

        public int ScriptFrameHeight { get { return UIProperties.ScriptFrameHeight; } set { UIProperties.ScriptFrameHeight = value; } }

        public bool DisableControlsAfterSave { get { return UIProperties.DisableControlsAfterSave; } set { UIProperties.DisableControlsAfterSave = value; } }

        public string AlwaysEditableControls { get { return UIProperties.AlwaysEditableControls; } set { UIProperties.AlwaysEditableControls = value; } }

        public string AlwaysDisabledControls { get { return UIProperties.AlwaysDisabledControls; } set { UIProperties.AlwaysDisabledControls = value; } }

        public void AlwaysEditableControls_Add(string controlId) { AlwaysEditableControls = ListAdd(AlwaysEditableControls, controlId); }

        public void AlwaysEditableControls_Remove(string controlId) { AlwaysEditableControls = ListRemove(AlwaysEditableControls, controlId); }

        public void AlwaysDisabledControls_Add(string controlId) { AlwaysDisabledControls = ListAdd(AlwaysDisabledControls, controlId); }

        public void AlwaysDisabledControls_Remove(string controlId) { AlwaysDisabledControls = ListRemove(AlwaysDisabledControls, controlId); }

        public int DDBoxLeft { get { return DDBoxProperties.Left; } set { DDBoxProperties.Left = value; } }

        public int DDBoxTop { get { return DDBoxProperties.Top; } set { DDBoxProperties.Top = value; } }

        public int DDBoxSpace { get { return DDBoxProperties.Space; } set { DDBoxProperties.Space = value; } }

        public int DDBoxWidth { get { return DDBoxProperties.Width; } set { DDBoxProperties.Width = value; } }

        public string DDBoxBlankSelectionText { get { return DDBoxProperties.BlankSelectionText; } set { DDBoxProperties.BlankSelectionText = value; } }

        #endregion

        #region Script nodes

        /// <summary>The script tree as &lt;SCRIPT BlankUrl="…"&gt; holding the ITEM tree of SCRIPTNODES.</summary>
        public XmlDocument ConvertScriptNodesToXml()
        {
            EditableElement scriptNodes = Root.Section("SCRIPTNODES");
            XmlDocument document = new XmlDocument();
            XmlElement script = document.CreateElement("SCRIPT");
            script.SetAttribute("BlankUrl", scriptNodes.GetString("BlankUrl"));
            foreach (XmlElement item in scriptNodes.Element.ChildNodes.OfType<XmlElement>())
                script.AppendChild(document.ImportNode(item, true));
            document.AppendChild(script);
            return document;
        }

        /// <summary>Replaces the SCRIPTNODES content with the ITEM tree and BlankUrl of a &lt;SCRIPT&gt; document.</summary>
        public void AssignScriptNodes(XmlDocument scriptDocument)
        {
            EditableElement scriptNodes = Root.Section("SCRIPTNODES");
            scriptNodes.Element.RemoveAll();
            scriptNodes.SetString("BlankUrl", scriptDocument.DocumentElement.GetAttribute("BlankUrl"));
            foreach (XmlElement item in scriptDocument.DocumentElement.ChildNodes.OfType<XmlElement>())
                scriptNodes.Element.AppendChild(m_Document.ImportNode(item, true));
        }

        #endregion

        #region Comma separated lists

        private static string ListAdd(string list, string value)
        {
            List<string> items = (list ?? "").Split(',').Where(item => item.Trim() != "").ToList();
            if (!items.Contains(value)) items.Add(value);
            return string.Join(",", items);
        }

        private static string ListRemove(string list, string value)
        {
            return string.Join(",", (list ?? "").Split(',').Where(item => item.Trim() != "" && item.Trim() != value));
        }

        #endregion
    }
}
