using System;
using System.Xml;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;
using Welririx.GIS;
using Welririx.Property;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Search;
using Welririx.Core.ConfigurationNew.Derived.CallCentre;
#if (!CoreV5)
#else
using Welririx.Core.ConfigurationMigration.Derived.CallCentre;
#endif

using System.Web.UI.WebControls;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Web;
using System.Linq;
using Welririx.Core.ConfigurationNew;

namespace Welririx.CRM.CallCentre
{
	/// <summary>
	/// Call centre applet: swaps the right panel pages, handles address search results and loads the map.
	/// </summary>
	public partial class CallCentreApplet : SearchApplet
	{
		public Result Rule_swapPages(string pageName)
		{
			Result result = Result.Success;
            if (pageName == UCC_PAGE_SCRIPT)
            {
                this.ReSyncScript();
                return result;
            }
			return Rule_swapPages(pageName, null, true);
		}

        private static CmdRenderScript PubSub(string topic, string data = "")
        {
            return new CmdRenderScript(string.Format("cview && cview.require && cview.require(['dojo/topic'], function (topic) {{topic.publish('{0}', '{1}')}});", topic, data));
        }

		public Result Rule_swapPages(string pageName, string URL, bool Reload)
		{
            Result result = Result.Success;
            Page.AddCommand(PubSub("hidemap"));

			if (pageName == UCC_PAGE_MAP)
                if (!CurrentUser.HasLicense("GIS Map Drawer"))
                {
                    ServerApplication.LogEntry("CallCentre.LoadMap", ResultSeverity.Error, 0, "GIS Map Drawer is not licensed for " + CurrentUser.UserName);
                    return result;
                }

            if (pageName != (string)GetStateValue(STATE_VARIABLE_UCC_PAGE_CURRENT) || Reload)
			{                
                result = this.SwapView(CONTROL_UCC_RIGHT_PANEL, PagePath + "/" + pageName, out CmdSwapView cmdSwap);
                CheckResult(result);

				if (result.IsSuccess)
				{
                    SaveStateValue(STATE_VARIABLE_UCC_PAGE_CURRENT, pageName);
					
					if (pageName == UCC_PAGE_HOMEPAGE)
					{
						LoadHomePage();
					}

					if (pageName == UCC_PAGE_SCRIPT)
					{
                        LoadScriptLinkTextTemplate();

						if (URL != null)
						{
							GroupBox gb = (GroupBox)FindControl(CONTROL_GROUPBOX_SCRIPT);
							Literal l = new Literal();
							l.Text = string.Format(
								@"<IFRAME name=""ScriptPage"" src='{0}' width=100% height=" + this.Config.ScriptFrameHeight.ToString() + "px></IFRAME>", URL);
							gb.Controls.Add(l);
						}
					}
					
					if (pageName == UCC_PAGE_CASEMANAGEMENT)
					{
						LoadCaseManagementData();
					}

					if (pageName == UCC_PAGE_WATEROFF)
					{
						LoadWaterOffData();
					}

                    if (pageName == UCC_PAGE_MAP)
                    {
                        object mapLoaded = GetStateValue(STATE_VARIABLE_MAP_LOADED);
                        if (mapLoaded == null)
                        {
                            this.SaveStateValue(STATE_VARIABLE_MAP_LOADED, true);
                        }
                        else
                        {
                            Page.AddCommand(PubSub("showmap", CONTROL_UCC_RIGHT_PANEL));
                            cmdSwap.Content.Controls.Clear();
                        }
                        LoadMap();
                    }                    

                    try
					{
						//Load the Comments for the Complaint
						SetCallerComments();
					}
					catch
					{}
				}
			}
			return result;
		}

        public Result OnProblemDetailsSelected()
        {
            Result result = Result.Success;

            try
            {
                OnSelectProblemTab();
                
                bool isSaved = (bool)GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED);
                if (!isSaved)
                    SaveStateValue("LastSelectedTab", TAB_PAGE_ID_PROBLEMDETAILS);
            }
            catch (WelririxException ex)
            {
                return ex.Res;
            }
            catch (Exception ex)
            {
                result = new Result(0, ResultSeverity.Error, ex.Message, ex);
            }
            return result;
        }

        #region Performance Analysis - Read from the xml to determine whether we want to fill the tables everytime we call
        /// <summary>
        /// Read from the xml to determine whether we want to fill the tables everytime we call
        /// </summary>
        public void ReadPerformanceAnalysis()
        {
            if (File.Exists(ServerApplication.Path + @"\CallCentrePerformanceAnalysis.config"))
            {
                System.Xml.XmlTextReader textReader = null;
                try
                {
                    bool startloadWaterOff = false;
                    bool startloadCaseManagement = false;
                    bool startloadMap = false;
                    bool startjobListSearch = false;
                    bool startloadHistory = false;

                    textReader = new XmlTextReader(ServerApplication.Path + @"\CallCentrePerformanceAnalysis.config");
                    textReader.XmlResolver = null;

                    while (textReader.Read())
                    {
                        switch (textReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (textReader.Name == "LoadWaterOff")
                                {
                                    startloadWaterOff = true;
                                }
                                if (textReader.Name == "LoadCaseManagement")
                                {
                                    startloadCaseManagement = true;
                                }
                                if (textReader.Name == "LoadMap")
                                {
                                    startloadMap = true;
                                }
                                if (textReader.Name == "JobListSearch")
                                {
                                    startjobListSearch = true;
                                }
                                if (textReader.Name == "LoadHistory")
                                {
                                    startloadHistory = true;
                                }
                                break;

                            case XmlNodeType.Text:
                                if (startloadWaterOff)
                                {
                                    LoadWaterOffFlag = textReader.Value;
                                }
                                else if (startloadCaseManagement)
                                {
                                    LoadCaseManagementFlag = textReader.Value;
                                }
                                else if (startloadMap)
                                {
                                    LoadMapFlag = textReader.Value;
                                }
                                else if (startjobListSearch)
                                {
                                    JobListSearchFlag = textReader.Value;
                                }
                                else if (startloadHistory)
                                {
                                    LoadHistoryFlag = textReader.Value;
                                }
                                break;

                            case XmlNodeType.EndElement:
                                if (textReader.Name == "LoadWaterOff")
                                {
                                    startloadWaterOff = false;
                                }
                                if (textReader.Name == "LoadCaseManagement")
                                {
                                    startloadCaseManagement = false;
                                }
                                if (textReader.Name == "LoadMap")
                                {
                                    startloadMap = false;
                                }
                                if (textReader.Name == "JobListSearch")
                                {
                                    startjobListSearch = false;
                                }
                                if (textReader.Name == "LoadHistory")
                                {
                                    startloadHistory = false;
                                }
                                break;

                            case XmlNodeType.Attribute:
                                break;
                        }
                    }
                    textReader.Close();
                }
                catch (Exception)
                {
                    if (textReader != null) textReader.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Historical Data Details Tab
        /// </summary>
        /// <returns></returns>
        public Result Rule_swpHistorySearchResults(params object[] keys)
        {
            Result result = Result.Success;
            GetServiceRequestComments();
            result = FillTab(VContext.SourceID, (string)keys[0], PagePath + TAB_PAGE_HISTORY_SEARCH);
            if (result.IsSuccess)
            {
                LoadHistoryData();
            }
            return result;
        }
        
        #region Reload History Data
        /// <summary>
        /// Historical data is fetched for the search entered in the address search control.
        /// When the requests are logged, this rule needs to be fired to reload the History data.
        /// </summary>
        /// <returns></returns>
        public Result ReloadHistory()
        {
            Result result = Result.Success;
            this.LoadHistoryData();
            return result;
        }
        #endregion

        /// <summary>
        /// Load the caller comments and the address search results (just after the Search was performed)
        /// </summary>
        /// <returns></returns>
        public Result PerformAddrSearchComplete(DataTablePager dtp)
        {

            Result result = Result.Success;

            Log("In PerformAddrSearchComplete - Start");

            #region Reload Data for Search results: Complaint comments
            Log("In PerformAddrSearchComplete - before SetCallerComments");
            //Load the Comments for the Complaint

            this.SetCallerComments();

            Log("In PerformAddrSearchComplete - after SetCallerComments");

            #endregion

            if (dtp != null)
            {
                Log("In PerformAddrSearchComplete - before bind Address Search Results to Grid");
                //first fill grid up and refresh
                result = LoadDataTableToGrid(dtp, CONTROL_ADDRESS_SEARCH_GRID);
                Log("In PerformAddrSearchComplete - after bind Address Search Results to Grid");

                if (dtp.Rows.Count == 1)
                {
                    Log("In PerformAddrSearchComplete - before load Address because unique address found");
                    //call LoadAddessGeneral
                    int nAddressKey = Int32.Parse(dtp.Rows[0][0].ToString());
                    result = LoadAddessGeneral(nAddressKey);
                    Log("In PerformAddrSearchComplete - after load Address because unique address found");
                }
                else
                {
                    Log("In PerformAddrSearchComplete - more than 1 address found. Before switching to address search grid");
                    string rightPanelID = (string)GetStateValue("GBRightPanelID");
                    Page.AddCommand(new CmdCollapseGroupBox(rightPanelID, true));
                    Page.AddCommand(new CmdSetCurrentTab(CONTROL_TABPANE_JOBSLIST, "Address Search Results"));
                    Log("In PerformAddrSearchComplete - more than 1 address found. After switching to address search grid");
                }
            }

            Log("In PerformAddrSearchComplete - End");

            return result;
        }

        /// <summary>
        /// Loads the given contact into the contact child applet.
        /// </summary>
        public Result LoadContact(object nContactKey)
        {
            Result result = Result.Success;
            VisualDelegate oContactApplet = FindChild("Welririx.Resources.ContactControlApplet");

            if (oContactApplet != null)
            {
                result = CallChildApplet(oContactApplet, "LoadContact", new object[] { nContactKey });
            }
            return result;
        }

        /// <summary>
        /// Loads the map with markers for the current address and the listed requests and work orders.
        /// </summary>
        public Result LoadMap()
        {
            Result result = Result.Success;
            DateTime timeStart = DateTime.Now;

            Log("In LoadMap - Start");

            try
            {
                #region Build Components to send to Map
                int addrKey;
                result = GetAddressKey(out addrKey);
                // Get the grid that was opened - SR or Work
                GridState oGridState = (GridState)GetControlValueContaining(m_GridID);
                string rightPanelID = (string)GetStateValue("GBRightPanelID");
                Page.AddCommand(new CmdCollapseGroupBox(rightPanelID, false));

                // Call to get the marker setup
                List<IComponent> compsForMapMarkers = new List<IComponent>();
                IAddress addr = (IAddress)NewComponent("Welririx.Property.Address", CurrentUser);

                if (addrKey != 1)
                {
                    result += AddCompToList("Welririx.Property.Address", addrKey, ref compsForMapMarkers);
                    addr.AddressKey = addrKey;
                    addr.LoadByKey();
                }

                #region Add SR to list

                if (oGridState != null && oGridState.Data != null)
                {
                    DataTable srData = oGridState.Data.Table;
                    if (srData.Rows.Count > 0)
                    {
                        foreach (DataRow row in srData.Rows)
                        {
                            string serviceRequestKey = "SERVNO";
                            string workOrderKey = "HISTKEY";
                            if (row[serviceRequestKey].ToString() != "")
                            {
                                result += AddCompToList("Welririx.CRM.ServiceRequest", row[serviceRequestKey], ref compsForMapMarkers);
                            }
                            else if (row[workOrderKey].ToString() != "")
                            {
                                result += AddCompToList("Welririx.WorkManagement.WorkOrder", row[workOrderKey], ref compsForMapMarkers);
                            }
                        }
                    }
                }

                #endregion

                #endregion

                Log("In LoadMap - before InitMapState");

                MapState mapState;

                MapApplication mapApp = new MapApplication(CurrentUser);
                if (!Config.Config.MapDrawing.UseGIS)
                {
                    mapApp.IgnoreGIS = true;
                }

                result += mapApp.InitMapState("CRM.CallCentreApplet:RequestInfo", "", compsForMapMarkers, true);

                if (!result.IsSuccess)
                {
                    throw new WelririxException(result);
                }
                mapState = mapApp.State;
                mapState.ClearClientMarkers();

                Log("In LoadMap - after InitMapState");
    
                Log("In LoadMap - before set map control value");

                if (result.IsSuccess)
                {
                    result += SetControlValue(GetDecoratedName(this.m_MapID), mapState);
                }
                Log("In LoadMap - after set map control value");
                if (!result.IsSuccess)
                {
                    throw new WelririxException(result);
                }
            }
            catch (Exception ex)
            {
                ServerApplication.LogEntry("CallCentre.LoadMap", ResultSeverity.Error, 0, ex.ToString());
                result = this.Rule_swapPages(UCC_PAGE_MAPERROR, null, true);
                if (result.IsSuccess)
                {
                    HTMLComments htmlComments = (HTMLComments)FindControl("HTMLCommentsErr");
                    htmlComments.Text = "<P>&nbsp;</P><P>&nbsp;</P><P>&nbsp;</P><P>&nbsp;</P><P align=center><B>The connection to the GIS system has been lost</B></P>";
                }
            }

            DateTime timeEnd = DateTime.Now;
            TimeSpan durLoadMap = timeEnd.Subtract(timeStart);

            ServerApplication.LogEntry("CallCentre.Performance", ResultSeverity.Info, 0, "Load Map , start = " + timeStart + " , end = " + timeEnd + " , duration = " + ((int)durLoadMap.TotalSeconds).ToString() + " s");

            Log("In LoadMap - End");
            return result;
        }
        private Result AddCompToList(String p_sMoniker, object p_oKey, ref List<IComponent> p_oComps)
        {
            Result rs = Result.Success;
            IComponent comp = (IComponent)NewComponent(p_sMoniker, CurrentUser);
            if (comp != null)
            {
                comp.PrimaryKey = p_oKey;
                p_oComps.Add(comp);
            }
            else
            {
                rs += new Result(0, ResultSeverity.Error, String.Format("Unable to create component with moniker: {0} and key: {1}", p_sMoniker, p_oKey));
            }
            return rs;
        }

        public new Result HandleMapEvent(string p_sMapID)
        {
            //	This method is the event handler that should be called to refresh the map

            //Populate call taker comments again
            SetCallerComments();

            return base.HandleMapEvent(p_sMapID);
        }

        public struct ResultCodesApplet
        {
            public static long ComponentIsNull = 0;
            public static long NODATAFound = 7;
        }

        enum DataLoadingType
        {
            History = 0,
            CaseManagement = 1,
            WaterOff = 2,
        }

        enum IDOperativeType
        {
            Standard = 0,
            Union = 1
        }

        static int CompareDisplayOrder(IComponent x, IComponent y)
        {
            return ((IDetailPage)x).DisplayOrder.CompareTo(((IDetailPage)y).DisplayOrder);
        }
    }

    /// <summary>
    /// Summary description forCaseManagementPage.
    /// </summary>
    public class CaseManagementPage : System.Web.UI.UserControl
    {
        protected Welririx.UI.Web.Controls.Grid gdCaseManagementSearch;
        protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
        protected Welririx.UI.Web.Controls.Grid Grid1;
		#region Object Methods
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
		#endregion
    }

	#region Custom Help Classes
	[Serializable]
	public class CallCentreConfiguration
	{
		public CallCentreHomePage HomePageProperties = new CallCentreHomePage();
		public CallCentreUIProperties UIProperties = new CallCentreUIProperties();
		public CallCentreSearchProperties SearchProperties = new CallCentreSearchProperties();
        public MapDrawerProperties MapDrawingProperties = new MapDrawerProperties();
		public FormulaProperties Formulae = new FormulaProperties();
        public ScriptPathProperties ScriptPath = new ScriptPathProperties();
		
		public string GetXml()
		{
			XmlSerializer ser = new XmlSerializer(this.GetType());
			StringBuilder sb = new StringBuilder();
			StringWriter writer = new StringWriter(sb);

			ser.Serialize(writer, this);
			return sb.ToString();
		}
		
		public static CallCentreConfiguration Load(string FileName)
		{
			FileStream fs = File.OpenRead(FileName);

			XmlSerializer ser = new XmlSerializer(typeof(CallCentreConfiguration));
			CallCentreConfiguration loPluginConfig = new CallCentreConfiguration();
			try
			{
				loPluginConfig = (CallCentreConfiguration)ser.Deserialize(fs);
			}
			finally
			{
				fs.Close();
			}

			return loPluginConfig;
		}
	}

	[Serializable]
	public class CallCentreHomePage
	{
		public string HomePageUrl = "";
		public ScriptURLType UrlType = ScriptURLType.URL;

		public CallCentreHomePage()
		{

		}
	}

    [Serializable]
    public class ScriptPathProperties
    {
        public string PhysicalPath = "";
        public string UrlPath = "";
    }

	[Serializable]
	public class CallCentreUIProperties
	{
		public DropDownBoxProperties DDBoxProperties = new DropDownBoxProperties();
		public ScriptWindowProperties ScriptFrameProperties = new ScriptWindowProperties();
		public ProblemLookupMethod ProblemLookupType;
		public string PromptIfAlreadySavedMessage = "";
		public bool PromptIfAlreadySaved = false;

		public System.Collections.ArrayList AlwaysEditableControls = new System.Collections.ArrayList();
		public System.Collections.ArrayList AlwaysDisabledControls = new System.Collections.ArrayList();

		public bool DisableControlsAfterSave;
	}

	[Serializable]
	public class CallCentreSearchProperties
	{
		public decimal RadiusFromAddress;
		public decimal CaseManagementRadiusFromAddress;
		public int CaseManagementEventHandlerKey;
		public decimal WaterOffRadiusFromAddress;
		public int WaterOffEventHandlerKey;
		public int HistorySearchEventHandlerKey;
		public int DuplicateRequestsCheck_CreatedInTheLastXMinutes;
		public int SRExpireDays = 90;
		public System.Collections.ArrayList JobsListExcludedRequestTypes = new System.Collections.ArrayList();
	}

	[Serializable]
	public class DropDownBoxProperties
	{
		private int m_Left = 10;
		public int Left
		{
			get
			{
				return m_Left;
			}
			set
			{
				m_Left = value;
			}
		}

		private int m_Top = 10;
		public int Top
		{
			get
			{
				return m_Top;
			}
			set
			{
				m_Top = value;
			}
		}

		private int m_Space = 10;
		public int Space
		{
			get
			{
				return m_Space;
			}
			set
			{
				m_Space = value;
			}
		}

		private int m_Width = 100;
		public int Width
		{
			get
			{
				return m_Width;
			}
			set
			{
				m_Width = value;
			}
		}

		private string m_BlankSelectionText = "-";
		public string BlankSelectionText
		{
			get
			{
				return m_BlankSelectionText;
			}
			set
			{
				m_BlankSelectionText = value;
			}
		}

		public DropDownBoxProperties(int left, int top, int space, int width)
		{
			m_Left = left;
			m_Top = top;
			m_Space = space;
			m_Width = width;
		}

		public DropDownBoxProperties()
		{

		}
	}

    [Serializable]
    public class ScriptWindowProperties
    {
        private int m_Height = 300;
        public int Height
        {
            get
            {
                return m_Height;
            }
            set
            {
                m_Height = value;
            }
        }
    }

    [Serializable]
	public class MapDrawerProperties
	{
		private int m_DefaultZoomLevel = 200;
		public int DefaultZoomLevel
		{
			get
			{
				return m_DefaultZoomLevel;
			}
			
			set
			{
				m_DefaultZoomLevel = value;
			}
		}

		public MapDrawerProperties()
		{
		}
	}

	[Serializable]
	public class FormulaProperties
	{
		private int m_DefaultValueFormulaKey;
		private int m_OnSavePromptEventKey;
		private int m_AddCallEventKey;
		private int m_SwitchToDetailFormulaKey;
		private int m_BeforeSaveEventKey;
		private int m_PopulateFromAddressFormulaKey;
		private int m_PopulateFromContactFormulaKey;

		public int AddCallEventKey
		{
			get
			{
				return m_AddCallEventKey;
			}
			set
			{
				m_AddCallEventKey = value;
			}
		}

		public int BeforeSaveEventKey
		{
			get
			{
				return m_BeforeSaveEventKey;
			}
			set
			{
				m_BeforeSaveEventKey = value;
			}
		}

		public int DefaultValueFormulaKey
		{
			get
			{
				return m_DefaultValueFormulaKey;
			}
			set
			{
				m_DefaultValueFormulaKey = value;
			}
		}

		public int OnSavePromptEventKey
		{
			get
			{
				return m_OnSavePromptEventKey;
			}
			set
			{
				m_OnSavePromptEventKey = value;
			}

		}

		public int SwitchToDetailFormulaKey
		{
			get
			{
				return m_SwitchToDetailFormulaKey;
			}
			set
			{
				m_SwitchToDetailFormulaKey = value;
			}

		}

		public int PopulateFromAddressFormulaKey
		{
			get
			{
				return m_PopulateFromAddressFormulaKey;
			}
			set
			{
				m_PopulateFromAddressFormulaKey = value;
			}
		}

		public int PopulateFromContactFormulaKey
		{
			get
			{
				return m_PopulateFromContactFormulaKey;
			}
			set
			{
				m_PopulateFromContactFormulaKey = value;
			}
		}
	}
	#endregion

	/// <summary>
	/// Summary description forContactPopup.
	/// </summary>
	public abstract class ContactPopup : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.Grid ContactList;

		#region Object Methods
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		#endregion
	}

	/// <summary>
	/// Summary description forContactPopupApplet.
	/// </summary>
	public class ContactPopupApplet : ChildVisualApplet
	{
		const string STATE_VARIABLE_GRID_DATA = "GRID_DATA";
		const string CONTROL_CONTACT_GRID = "ContactList";

		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;
			result = base.SetDefaultValues();
			return result;
		}
		
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			
			this.ClearStateValue(STATE_VARIABLE_GRID_DATA);
		}
		
		protected override string PageUrl
		{
			get
			{
				return this.PagePath + "/ContactPopup.aspx";
			}
		}

		public Result InitView(DataTable data)
		{
			Result result = Result.Success;
			this.SaveStateValue(STATE_VARIABLE_GRID_DATA, data);
			result = OpenModalWindow(this.PagePath + "/ContactPopup.aspx", 700, 336, "Select Contact");
			return result;
		}
		
		protected override Result InitialLoad()
		{
			Result result = Result.Success;
			result = base.InitialLoad();
			DataTable dt = (DataTable)GetStateValue(STATE_VARIABLE_GRID_DATA);
			Grid cliGrid = (Grid)this.FindControl(CONTROL_CONTACT_GRID);
			cliGrid.State.AddData(dt);
			result = cliGrid.State.Refresh(true);
			return result;
		}
		
		public Result SelectRecord()
		{
			Result result = Result.Success;
			GridState gs = (GridState)GetControlValue(CONTROL_CONTACT_GRID);
			if (gs != null)
			{
				if (gs.SelectedKey != null)
				{
					string key = (string)gs.SelectedKey;
					result = CloseModalView(Convert.ToInt32(key));
				}
				else
				{
					OpenMessageBox("Select a row from the grid.");
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Summary description for CustomerCallPopup.
	/// </summary>
	public class CustomerCallPopup : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.EditBox ebCallDuration; 
        protected Welririx.UI.Web.Controls.EditBox ebCallTakenBy; 
		protected Welririx.UI.Web.Controls.UserControlContainer uccContact; 
		protected Welririx.UI.Web.Controls.CheckBox cbSetAsPrimaryCaller;
        protected Welririx.UI.Web.Controls.GroupBox GroupBox1;

		#region Object Methods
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		#endregion
	}
}
