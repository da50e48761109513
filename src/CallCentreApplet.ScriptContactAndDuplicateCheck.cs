using System;
using System.Collections;
using System.Data;
using System.Text;
using Welririx.AssetManagement;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.CallCentre;
using Welririx.Core.Data.Paging;
using Welririx.GIS;
using Welririx.Search;
using Welririx.UI.Web.Controls;

namespace Welririx.CRM.CallCentre
{
    /// <summary>
    /// Summary description for CallCentreApplet.
    /// </summary>
    public partial class CallCentreApplet : SearchApplet
    {
        #region Private Methods


        /// <summary>
        /// Get's the Text Template for the links at the top of the page
        /// put's it on the page...
        /// Note : depricating the HtmlEventClick mothod so as not to get
        /// the old fashion ActiveX feel of the nothern web pages...
        /// this forces us to have to click the problem twice to load
        /// the script (once at the line level, and the other link
        /// at the script level);
        /// </summary>
        private void LoadScriptLinkTextTemplate()
        {
            // get the page content from the treeContent
            ScriptTreeContent ourContent = (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);

            // get the current swap count
            int nSwapCount = (int)GetStateValue(STATE_VARIABLE_SWAP_COUNT);
            // increment it since we are about to do one
            nSwapCount++;

            // load the textTemplate
            TextTemplate theText = FindControl(CONTROL_TEXT_TEMPLATE_LINKS) as TextTemplate;

            // string together the template text
            // it goes like this
            // {0} {1} {2}... {7} (the number of links to display;
            System.Text.StringBuilder showTemplate = new System.Text.StringBuilder();

            // get the control node links hashTable
            Hashtable theContolNodeLinks = (Hashtable)GetStateValue(STATE_VARIABLE_CONTROL_NODE_LINKS);

            // remove any Old Links first
            Hashtable keyList = (Hashtable)theContolNodeLinks.Clone();
            foreach (DictionaryEntry entry in keyList)
            {
                if (entry.Key.ToString().Contains(CONTROL_LABEL_LINK))
                    theContolNodeLinks.Remove(entry.Key);
            }
            keyList.Clear();
            // add the paramaters to the {0},{1},... {N} so it'll fill in the blanks
            for (int i = 0; i < ourContent.LargestLinkListNodeCount + 1; i++)
            {
                // new a new label with the new attributes
                Label theOtherLabel = new Label();
                theOtherLabel.ID = CONTROL_LABEL_LINK + nSwapCount.ToString() + (i).ToString();
                theOtherLabel.Text = "";
                theOtherLabel.InfoViewer = CONTROL_EVENT_PROBLEM_SCRIPT_CLICKED;
                theText.Labels.Add(theOtherLabel);
                theContolNodeLinks.Add(GetDecoratedName(theOtherLabel.ID), i);
                showTemplate.Append("{" + i.ToString() + "} ");
            }
            theText.Template = showTemplate.ToString();

            // save the statevariables to the server (only the one)
            SaveStateValue(STATE_VARIABLE_CONTROL_NODE_LINKS, theContolNodeLinks);
            SaveStateValue(STATE_VARIABLE_SWAP_COUNT, nSwapCount);


        }


        /// <summary>
        /// Load the Javascript Event Handler for the DropDown Boxes
        /// </summary>
        private void LoadDropDownBoxes()
        {
            ScriptTreeContent theContent =
                (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);

            // get the groupArea so we can Add our DropDown Boxes

            // Find the group area to add to
            GroupArea theGArea = FindControl(CONTROL_GROUP_AREA_PROBLEM) as GroupArea;

            Hashtable theContolNodeLinks = (Hashtable)GetStateValue(STATE_VARIABLE_CONTROL_NODE_LINKS);

            // get the existing Node Links

            for (int i = 0; i < theContent.DeepestNodeDepth; i++)
            {
                // new Up a DropDown Box
                DropDownBox theDD = NewDropDownList(Config.DDBoxProperties, 
                    CONTROL_DROPDOWNBOX_PROBLEM, i);

                // add it to the group area
                theGArea.Controls.Add(theDD);

                // add it to the Control Link array so we prefix the ID with 
                theContolNodeLinks.Add(GetDecoratedName(theDD.ID), i);
            }
            // update the State value
            SaveStateValue(STATE_VARIABLE_CONTROL_NODE_LINKS, theContolNodeLinks);

        }

        /// <summary>
        /// Loads the Tree with the ProblemHierarchy
        /// </summary>
        private void LoadProblemTree()
        {
            ScriptTreeContent theContent =
                (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);

            Tree OurTree = (Tree)FindControl(CONTROL_TREE_PROBLEM);

            // the rootnode
            OurTree.RootNode.Children.Add(theContent.RootNode);

        }

        private void LoadHTML(string theHTML, ScriptURLType LastScriptURLType)
        {
            // Load the Page
            // Check if the Page is not already loaded
            // Get State Value
            string CurrentHTMLPage = (string)GetStateValue(STATE_VARIABLE_UCC_PAGE_CURRENT);

            // if there is no page load it or load it again if different URLType
            if (LastScriptURLType != ScriptURLType.File || CurrentHTMLPage != UCC_PAGE_SCRIPT)
            {
                // swap it
                Rule_swapPages(UCC_PAGE_SCRIPT, null, true);
            }

            // load the HTML Comments.
            // Get Control Name
            SetControlAttribute(CONTROL_HTMLCOMMENTS_SCRIPT, "Visible", "true");
            SetControlValueEx(CONTROL_HTMLCOMMENTS_SCRIPT, theHTML);

        }

        private void LoadURL(string URL, ScriptURLType LastScriptURLType)
        {
            Rule_swapPages(UCC_PAGE_SCRIPT, URL, true);

        }
        private void ReSyncScript()
        {
            // called after comments are added.

            ScriptTreeContent theContent =
                (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);

            // get the current node ID
            string theNodeID = theContent.CurrentNode.NodeId;

            // Load Script
            LoadScript(theNodeID);

        }
        private void LoadScript(string ActionNodeID)
        {
            // Get the Content,
            ScriptTreeContent theContent =
                (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
            // Set Current Node
            theContent.SetCurrentNode(ActionNodeID);

            // Swap the screen if necessary
            // get the last URL Type
            ScriptURLType LastScriptURLType = (ScriptURLType)GetStateValue(STATE_VARIABLE_LAST_URL_TYPE);

            #region load the content
            switch (theContent.CurrentNode.UrlType)
            {

                case ScriptURLType.File:
                    LoadHTML(theContent.CurrentHTMLScript, LastScriptURLType);
                    break;
                case ScriptURLType.URL:
                    string theURL = theContent.CurrentNode.Url;
                    if (theURL == "")
                    {
                        theURL = theContent.BlankURL;
                    }
                    LoadURL(theURL, LastScriptURLType);
                    break;
            }
            // resave the LastScriptURLType
            this.SaveStateValue(STATE_VARIABLE_LAST_URL_TYPE, theContent.CurrentNode.UrlType);
            #endregion

            // look at the Link Node Text Values and Length
            // Load the Text Template
            LoadScriptLinkText(theContent.LinkNodeTextValues,
                theContent.LargestLinkListNodeCount,
                theContent.CurrentNode.NodeDepth);

            // set the ProblemCodeKey (if not the blankKey)

            // get the current SR ComponentList
            IServiceRequest oSR = (IServiceRequest)this.CompList.GetByID("ServiceRequest");
            bool currentRequestSaved = (bool)GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED);

            //if current SR is saved, don't modify the RequestType
            if (!currentRequestSaved)
            {
                if (theContent.CurrentNode.ProblemCodeKey > 1)
                {
                    // set the component list
                    if (oSR.RequestType.RequestTypeKey != theContent.CurrentNode.ProblemCodeKey)
                    {
                        oSR.RequestType = GetRequestType(theContent.CurrentNode.ProblemCodeKey);
                        RefreshOnRequestTypeChange(oSR);
                    }
                }
                else
                {
                    // blank it out
                    // Refreshing the request type
                    oSR.RequestType = GetRequestType(1);
                    GetCurrentImpactsAndSeverities(oSR.RequestType);

                    // clear the Problem Type and its Priority
                    oSR.RequestType.Clear();
                    oSR.Priority.Clear();

                    //reload detail pages
                    this.RefreshDetailPages();
                }
            }

            // set the Drop-Downs if necessary
            if (Config.ProblemLookupType == CallCentreConfig.ProblemLookupMethod.DropDownList)
            {
                // Set the Drop Downs
                SetDropDownValues(theContent, ActionNodeID);
            }
            else
            {
                #region load the TreeNode to the content area
                // Handles the Tree situation
                TreeSelectionState treeState = null;

                try
                {
                    if (!this.InViewPage)
                        treeState = GetProblemTreeState();
                }
                catch
                {
                }

                if (treeState != null)
                {
                    treeState.ActionNodeId = ActionNodeID;
                    SetControlValueEx(CONTROL_TREE_PROBLEM, treeState);
                }
                #endregion
            }
            // Expand the Tree Node to the current Node (if the user wants to)
            if (Config.ProblemLookupType == CallCentreConfig.ProblemLookupMethod.Tree)
                ExpandToNode(theContent.GetNode(ActionNodeID));
        }

        private void RefreshOnRequestTypeChange(IServiceRequest oSR)
        {
            Result theRes = ValidateAddressAndUpdateGIS(false);

            if (theRes.IsSuccess)
            {
                this.SaveStateValue("LastRequestType", oSR.RequestType.RequestType);

                // refresh the page zones
                theRes = SetControlsBasedOnRequestType();
                CheckResult(theRes, "From SetControlsBasedOnRequestType()");

                // Invoke the Default Value Formula
                InvokeDefaultFormula(oSR);

                //Get Current Impacts and Severities based on reqtypekey and set the default values
                GetCurrentImpactsAndSeverities(oSR.RequestType);

                //reload detail tabbed pages
                RefreshDetailPages();
                //Decide whether to switch to Detail Tab
                SwitchToDetailPage(oSR);
            }
        }

        public void ClearImpactsAndSeverities()
        {
            // set the eventhandler to do it because of doing it on the server causes
            // data file breaks (over the lan we send javascript that gets consumed
            // a little too late, big time lag.
            SetControlValue(CONTROL_DROPDOWNBOX_IMPACT, CONTROL_VALUE_DROPDOWN_NO_SELECTION);
            SetControlValue(CONTROL_DROPDOWNBOX_SEVERITY, CONTROL_VALUE_DROPDOWN_NO_SELECTION);
            
            SetControlAttribute(GetControlName(CONTROL_DROPDOWNBOX_IMPACT), "Text", "");
            SetControlAttribute(GetControlName(CONTROL_DROPDOWNBOX_SEVERITY), "Text", ""); 

        }

        private void SwitchToDetailPage(IServiceRequest oSR)
        {
            // Configurable Formula check
            object formulaResult = null;
            Result res;
            if (Config.SwitchToDetailFormulaKey != 0)
            {
                res = ServerApplication.InvokeSpecificEvent(Config.SwitchToDetailFormulaKey,
                    CurrentUser, out formulaResult, oSR);
                CheckResult(res);
            }

            if (null != formulaResult && formulaResult.ToString() != "")
            {
                res = this.Page.AddCommand(new CmdSetCurrentTab(CONTROL_TABPANE_CALLCENTRE, formulaResult.ToString()));
                CheckResult(res);
            }
        }

        /// <summary>
        /// A Method that can be invoked from external
        /// resources to Invoke the Default Valu Setting
        /// formula, so that the User gets the
        /// presets after something else has 
        /// changed the data
        /// </summary>
        /// <returns></returns>
        public Result InvokeDefaultFormula()
        {
            Result res = Result.Success;

            try
            {
                // Get the SR from the compList
                IServiceRequest oSR =
                    (IServiceRequest)CompList.GetByID("ServiceRequest");

                // invoke the Method
                InvokeDefaultFormula(oSR);

            }
            catch (WelririxException hEx)
            {
                return hEx.Res;
            }
            catch (Exception ex)
            {
                return new Result(0, ResultSeverity.Fatal, ex.Message, ex);
            }
            return res;
        }

        private void InvokeDefaultFormula(IServiceRequest oSR)
        {
            // Configurable Formula check
            object formulaResult = null;
            Result res;
            ScriptTreeContent theContent =
                (ScriptTreeContent)GetStateValue(STATE_VARIABLE_SCRIPT_TREE_CONTENT);
            // Reach in and temporarilyset the refnum to Hold the impact/severity
            string backupRefNum = oSR.ReferenceNumber;
            string nodePath = ScriptTreeContent.GetFullNodePath(theContent.CurrentNode, "--");

            try
            {
                string impact = (string)GetControlValue(CONTROL_DROPDOWNBOX_IMPACT);
                string severity = (string)GetControlValue(CONTROL_DROPDOWNBOX_SEVERITY);
                oSR.ReferenceNumber = impact + ","+severity;
            }
            catch (Exception)
            { 
            }

            if (Config.DefaultValueFormulaKey != 0)
            {
                res = ServerApplication.InvokeSpecificEvent(Config.DefaultValueFormulaKey,
                    CurrentUser, out formulaResult, oSR, nodePath);
                oSR.ReferenceNumber = backupRefNum;
                CheckResult(res);
            }

            // set it back to the way it was.
            oSR.ReferenceNumber = backupRefNum;
        }

        public IServiceRequestType GetRequestType(int RequestTypeKey)
        {
            Result res;
            IServiceRequestType requestType =
                (IServiceRequestType)NewComponent("Welririx.CRM.ServiceRequestType", CurrentUser);

            requestType.PrimaryKey = RequestTypeKey;
            res = requestType.LoadByKey();
            CheckResult(res, "loading the Problem Type.");

            if (res.IsNoDataFound)
            {
                throw new WelririxException(new Result(0, ResultSeverity.Fatal,
                    "The Service Request Type code: " + RequestTypeKey + " was not found in the system"));
            }

            return requestType;
        }



        private void LoadScriptLinkText(string[] Links, int LargestScriptLinkCount, int CurrentNodeDepth)
        {
            // LargestScriptLinkCount is a number indicating the largest 
            // number of links the script (Node) links has

            // get the current template linkCount
            int nCurrentCount = (int)GetStateValue(STATE_VARIABLE_SWAP_COUNT);
            for (int i = 0; i <= LargestScriptLinkCount; i++)
            {
                // see if we need to space it out with 
                string theValue = "";
                string ControlName = CONTROL_LABEL_LINK + nCurrentCount.ToString() + i.ToString();

                if (i < Links.Length)
                {
                    theValue = Links[i];
                }
                else if ((i == LargestScriptLinkCount) && (CurrentNodeDepth != 0))
                {
                    theValue = "Back";
                }
                else
                {
                    theValue = "";
                }
                SetControlValueEx(ControlName, theValue);

            }

        }

        private void SetDropDownValues(ScriptTreeContent theContent, string SelectedNodeID)
        {
            // Called on PostBack

            // don't do anything to it.
            for (int i = 0; i < theContent.DeepestNodeDepth; i++)
            {
                if (i <= theContent.CurrentNode.NodeDepth)
                {
                    string ControlName = CONTROL_DROPDOWNBOX_PROBLEM + i.ToString();
                    SetControlAttribute(ControlName, "Visible", "true", true);
                    if (i == theContent.CurrentNode.NodeDepth)
                    {
                        // Populate it with the Select Options from the ScriptTreeContent

                        // see if we need to add a ddBox or Remove it If Switching questions
                        // should be increasing or decreasing
                        if (theContent.LinkNodeTextValues.Length > 0)
                        {
                            // CmdSetDropDownBoxSelections
                            CmdSetDropDownBoxSelections theCmd = new CmdSetDropDownBoxSelections(GetDecoratedName(ControlName));

                            int k = 0;
                            foreach (string theString in theContent.LinkNodeTextValues)
                            {
                                if (theString != null && theString.Length > 0)
                                {
                                    theCmd.AddSelection(theString.Trim(), theContent.LinkNodeIDs[k].ToString());
                                    k++;
                                }
                            }
                            theCmd.AddSelection(Config.DDBoxBlankSelectionText, CONTROL_VALUE_DROPDOWN_NO_SELECTION);
                            this.Page.AddCommand(theCmd);

                            SetControlValueEx(ControlName, CONTROL_VALUE_DROPDOWN_NO_SELECTION);
                        }
                        else
                        {
                            // hide it
                            SetControlAttribute(CONTROL_DROPDOWNBOX_PROBLEM + i.ToString(), "Visible", "false");
                        }
                    }
                    else if (i == (theContent.CurrentNode.NodeDepth - 1))
                    {
                        SetControlValueEx(ControlName, SelectedNodeID);
                    }
                }
                else
                {
                    // hide it
                    SetControlAttribute(CONTROL_DROPDOWNBOX_PROBLEM + i.ToString(), "Visible", "false");
                }
            }
        }

        public Result SetServiceRequestLocationXY(double X, double Y)
        {
            Result res = Result.Success;

            IServiceRequest oSR =
                (IServiceRequest)this.CompList.GetByID("ServiceRequest");

            if (oSR != null)
            {
                oSR.XCoordinate = X;
                oSR.YCoordinate = Y;
                SetControlValue("cdLocationSet", true);
            }
            else
            {
                res = HandleSessionExpiration();
            }

            return res;
        }


        public Result SetServiceRequestLocation(Welririx.Core.Business.IComponent SelectedComp)
        {
            Result res = Result.Success;
            IServiceRequest oSR =
                (IServiceRequest)this.CompList.GetByID("ServiceRequest");

            if (oSR != null && SelectedComp != null && SelectedComp.IsLoaded)
            {
                if (SelectedComp is Welririx.Property.IAddress)
                {
                    // cast to int for code consistency
                    int nAddressKey = (int)SelectedComp.PrimaryKey;

                    // clear out the fromAddress stuff...
                    if (GetStateValue("ServiceRequestNumber") != null)
                    {
                        res = ClearFromAddress();
                    }

                    // load the Child Applet
                    res = LoadAddressChildAppletFromKey(nAddressKey);
                    CheckResult(res);
                    SetWaterSewerFlags(nAddressKey);

                    //Only requery Case Management and Water Off Jobs if id is different from
                    // last address loaded.  Otherwise, don't do it
                    bool hasAddressChanged = HasSelectedAddressChanged(nAddressKey);
                    int nJobs = 0;
                    int nWaterOffJobs = 0;
                    if (hasAddressChanged)
                    {
                        nJobs = LoadCaseManagementData();
                        nWaterOffJobs = LoadWaterOffData();

                    }

                    // Switch the tab to the JobsList
                    res = SwitchToJobsListTab();
                    CheckResult(res);

                    // Load the Job List
                    DataTablePager thePager;
                    res = SearchForJobs(out thePager);
                    CheckResult(res);
                    res = LoadDataTableToGrid(thePager, CONTROL_SEARCH_GRID);
                    CheckResult(res);

                    // addional results...
                    res = DisplayAddressWarning(nJobs, nWaterOffJobs);
                    CheckResult(res);
                    // end...
                }
                if (SelectedComp is Welririx.Property.IParcel)
                {
                    // cast to int for code consistency
                    oSR.Parcel.ParcelKey = (int)SelectedComp.PrimaryKey;
                }
                if (SelectedComp is IBaseAsset)
                {
                    ((IAssetBase)oSR.Asset).AssetKey = (int)SelectedComp.PrimaryKey;
                }

                if (SelectedComp is Welririx.Property.IPropertyInformation)
                {
                    oSR.PropertyKey.PropertyKey = (int)SelectedComp.PrimaryKey;
                }

                // just Save the cdLocationSet value, don't update the applet fields
                SetControlValue("cdLocationSet", true);
            }

            return res;

        }

        /// <summary>
        /// A key is passed in with, User modal comp on the compList, with a PrimaryKey preloaded
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public Result OnSelectRequestType(params object[] keys)
        {
            Result res = Result.Success;
            if ((keys != null) && (keys.Length > 0))
            {
                string serviceRequestTypeCode = keys[0].ToString().Trim();
                IServiceRequest oSR =
                    (IServiceRequest)this.CompList.GetByID("ServiceRequest");

                if (oSR != null)
                {
                    oSR.RequestType.RequestType = serviceRequestTypeCode;
                    res = oSR.RequestType.LoadByID();

                    if (res.IsSuccess && (!res.IsNoDataFound))
                    {
                        string instructions = oSR.RequestType.IntakeInstructions;
                        if (instructions != null && 
                            !string.IsNullOrEmpty(instructions.Trim()))
                        {
                                EnableControl("btnIntakeInfo", true);
                        }
                        else
                        {
                            EnableControl("btnIntakeInfo", false);
                        } 
                    }
                }
                else
                {
                    res = HandleSessionExpiration();
                }
            }

            return res;
        }

        protected override Result CheckContinue()
        {
            Result res = Result.Success;
            var validation = GetStateValue(STATE_VARIABLE_VALIDATE_SAVE);
            if ((validation != null) && 
                (validation is bool) && 
                ((bool) validation == true))
            {
                //application is popping into focus after webpage close, 
                //let's do the child applet proper check
                res = ValidateAndSave();
            }
            return res;
        }
        #endregion

        #region Contact and Duplicate Requests
        /// <summary>
        /// Create a contact based on the form
        /// </summary>
        /// <returns>Contact</returns>
        private Welririx.Resources.IContact GetContact()
        {
            int contactKey;
            Result res;

            res = this.GetContactKey(out contactKey, false);
            CheckResult(res);

            //New up a new contact chunk
            Welririx.Resources.IContact newContact = (Welririx.Resources.IContact)
                    NewComponent("Welririx.Resources.Contact", CurrentUser);

            // set the primary key to the key
            newContact.PrimaryKey = contactKey;

            // Load the Contact by the primary Key
            res = newContact.LoadByKey();
            CheckResult(res);

            return newContact;
        }

        /// <summary>
        /// Gets the Primary key for the contact
        /// </summary>
        /// <returns>Primary key for the Contact</returns>
        private Result GetContactKey(out int nContactKey, bool appendComments)
        {
            // init the return parameter
            Result res = Result.Success;
            nContactKey = 1;

            object passedContact = GetChildDelegatePrimaryKey("Welririx.Resources.ContactControlApplet");
            if (passedContact != null)
            {
                if (passedContact is string)
                {
                    nContactKey = int.Parse((string)passedContact);
                }
                else if (passedContact is int)
                {
                    nContactKey = (int)passedContact;
                }
                else if (passedContact is Welririx.Resources.IContact)
                {
                    Welririx.Resources.IContact contact = (Welririx.Resources.IContact)passedContact;
                    nContactKey = contact.ContactKey;
                    if ((contact.ContactKey == 1) || (contact.ContactKey == -99))
                    {
                        // first check to see if we are supposed to App the comments regardless...
                        if (appendComments == true)
                        {
                            res = this.AppendContactInfoToComments(contact);
                            // reset the key
                            contact.ContactKey = nContactKey = 1;
                            res = this.LoadContact(contact);
                        }
                    }
                }
            }

            if (nContactKey == 0)
            {
                nContactKey = 1;
            }

            // return the Result
            return res;
        }


        /// <summary>
        /// A Method to append the Unknown Contact Info
        /// to the beginning of the Comments
        /// </summary>
        /// <param name="oContact"></param>
        private Result AppendContactInfoToComments(Welririx.Resources.IContact oContact)
        {
            Result res = Result.Success;

            // get the customer call from the complist
            ICustomerCall oCall =
                (ICustomerCall)this.CompList.GetByID("CustomerCall");

            if (oCall != null)
            {
                // this is a little fugly ;/
                // but since the VB guys do.
                string sLastName = oContact.Identity.LastName;
                string sFirstName = oContact.Identity.FirstName;
                string sMiddleName = oContact.Identity.MiddleName;
                string sTitle = oContact.Identity.Title;
                string sAddressLine1 = oContact.AddressLine1;
                string sAddressLine2 = oContact.AddressLine2;
                string sCity = oContact.City;
                string sState = oContact.State;
                string sPostalCode = oContact.PostalCode;
                string sCountry = oContact.Country;
                string sDayPhone = oContact.DayPhone;
                string sEveningPhone = oContact.EveningPhone;
                string sFaxNumber = oContact.FaxNumber;
                string sPager = oContact.PagerNumber;
                string sPIN = oContact.PagerPIN;
                string sMobilePhone = oContact.MobileNumber;
                string sEmailAddress = oContact.EMailAddress;

                string theNewText = "";
                string theCurrentComments = oCall.Comments;

                //*********************************************************
                // -->  Build Paragraph 1 - the name records
                //*********************************************************
                if ((sTitle.Length > 0) || (sFirstName.Length > 0) ||
                    (sMiddleName.Length > 0) || (sLastName.Length > 0))
                {
                    theNewText = "<P>" + theNewText;

                    if (sTitle.Length > 0)
                    {
                        theNewText += sTitle + " ";
                    }

                    if (sFirstName.Length > 0)
                    {
                        theNewText += sFirstName;
                    }

                    if (sMiddleName.Length > 0)
                    {
                        theNewText = theNewText + " " + sMiddleName;
                    }

                    if (sLastName.Length > 0)
                    {
                        theNewText = theNewText + " " + sLastName;
                    }

                    if (sTitle.Length > 0 || sFirstName.Length > 0 ||
                    sMiddleName.Length > 0 || sLastName.Length > 0)
                    {
                        theNewText += "</P> ";
                    }
                }
                //*********************************************************
                // -->  Build Paragraph 2 - the address records
                //*********************************************************
                if ((sAddressLine1.Length > 0) || (sAddressLine2.Length > 0) ||
                    (sCity.Length > 0) || (sState.Length > 0) ||
                    (sPostalCode.Length > 0) || (sCountry.Length > 0))
                {

                    theNewText += "<P>";

                    if (sAddressLine1.Length > 0)
                    {
                        theNewText += sAddressLine1;
                    }

                    if (sAddressLine2.Length > 0)
                    {
                        theNewText = theNewText + " " + sAddressLine2;
                    }

                    if ((sAddressLine1.Length > 0) || (sAddressLine2.Length > 0))
                    {
                        theNewText += "<br>";
                    }

                    if (sCity.Length > 0)
                    {
                        theNewText += sCity;
                    }

                    if (sState.Length > 0)
                    {
                        theNewText = theNewText + " " + sState;
                    }

                    if (sPostalCode.Length > 0)
                    {
                        theNewText = theNewText + " " + sPostalCode;
                    }

                    if (sCountry.Length > 0)
                    {
                        theNewText = theNewText + " " + sCountry;
                    }

                    if ((sAddressLine1.Length > 0) || (sAddressLine2.Length > 0) ||
                    (sCity.Length > 0) || (sState.Length > 0) ||
                    (sPostalCode.Length > 0) || (sCountry.Length > 0))
                    {
                        theNewText += "</P> ";
                    }
                }

                //*********************************************************
                // -->  Build Paragraph 3 - the phonenumber records
                //*********************************************************
                if (sDayPhone.Length > 0)
                {
                    theNewText = theNewText + "Day Phone: " + sDayPhone + "<br>";
                }

                if (sEveningPhone.Length > 0)
                {
                    theNewText = theNewText + "Evening Phone: " + sEveningPhone + "<br>";
                }

                if (sFaxNumber.Length > 0)
                {
                    theNewText = theNewText + "Fax: " + sFaxNumber + "<br>";
                }

                if (sPager.Length > 0)
                {
                    theNewText = theNewText + "Pager: " + sPager;
                    if (sPIN.Length > 0)
                    {
                        theNewText = theNewText + " - " + sPIN;
                    }
                    theNewText += "<br>";
                }

                if (sMobilePhone.Length > 0)
                {
                    theNewText = theNewText + "Mobile: " + sMobilePhone + "<br>";
                }

                if (sEmailAddress.Length > 0)
                {
                    theNewText = theNewText + "Email Address: " + sEmailAddress + "<br>";
                }


                //*********************************************************
                // --> stick it in the footer
                //*********************************************************
                // Look for any instance of "Contact Information:"
                int UnknownContactFlag = theCurrentComments.IndexOf("Contact Information:");

                // if it's not there and there is something to add
                if (UnknownContactFlag == -1 && theNewText.Length > 0)
                {

                    if (theCurrentComments.Length > 0)
                    {
                        theCurrentComments = theCurrentComments + "<P></P><P>Contact Information:</P> " + theNewText;
                    }
                    else
                    {
                        theCurrentComments = "<P>Contact Information:</P> " + theNewText;
                    }

                    oCall.Comments = theCurrentComments;
                }
            }
            else
            {
                // somebody logged off try again
                res = this.HandleSessionExpiration();
            }

            return res;
        }

        /// <summary>
        /// This method is called when user clicked on ADD A NEW CALL button on intake
        /// page. It Checks whether possible duplicate requests are found. If found then
        /// call method to open DuplicateRequests web page, otherwise close the web page
        /// and continue with main call center page.
        /// </summary>
        /// <returns>Result object with result of calling this method</returns>
        public Result CheckDuplicateRequestsCallCentre()
        {
            Result result = Result.Success;

            IServiceRequest activeSR = (IServiceRequest)this.CompList.GetByID("ServiceRequest");
            Result theRequestResult = Result.Success;

            MapApplication theMap = new MapApplication(CurrentUser);

            IServiceRequestCollection srCollection = (IServiceRequestCollection)
                                                        NewComponent("Welririx.CRM.ServiceRequestCollection", CurrentUser);

            srCollection.GetPossibleDuplicateServiceRequests(ref theRequestResult, theMap, activeSR);

            if (result.IsSuccess && srCollection.Count > 0)
            {
                if (theRequestResult.IsSuccess)
                {
                    DataTable tableData;
                    result = this.ConvertToDataTable(srCollection, out tableData);

                    if (result.IsSuccess)
                    {
                        // Set state value back to calling page. Then show Web page on call center.
                        // Duplicate Requests web page will read latest value memorized with this
                        // statement.
                        this.SaveStateValue("DuplicateRequestDataTable", tableData);
                        this.SaveStateValue(STATE_VARIABLE_CURRENT_DISPLAY_PAGE, PAGE_NAME_DUPLICATEREQUESTS);

                        result =
                                this.OpenModalWindow(this.PagePath + "/" + PAGE_NAME_DUPLICATEREQUESTS,
                                                        800, 636, "Duplicate Requests");

                        result +=
                            new Result(0, ResultSeverity.Information,
                                       "Duplicate Requests Found. Openning Duplicate Requests Page");
                    }
                }
                else
                {
                    string message =
                        ServerApplication.Strings.LoadLocalString("DuplicateRequestsCheckFailed", this,
                                                                   new[] {theRequestResult.Description});

                    result =
                        this.OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.OkCancel,
                                            WhatToDoAfterDuplicateRequestCheckFailure,
                                            CmdShowMessageBox.MessageBoxButton.Ok);

                    result +=
                        new Result(0, ResultSeverity.Information,
                                   "Map returned exception on web request. Prompt user to continue");
                }

                return result;
            }
            else if (theRequestResult.HasFailed)
            {
                // Map application timed out or not able to communicate. 
                string message =
                    ServerApplication.Strings.LoadLocalString("DuplicateRequestsCheckFailed", this,
                                                               new[] { theRequestResult.Description });

                result =
                    this.OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.OkCancel,
                                        WhatToDoAfterDuplicateRequestCheckFailure,
                                        CmdShowMessageBox.MessageBoxButton.Ok);

                result +=
                    new Result(0, ResultSeverity.Information,
                               "Map returned exception on web request. Prompt user to continue");
            }

            return result;
        }
            
        /// <summary>
        /// Delegate function for Cancel processing in the above message. 
        /// </summary>
        /// <param name="args">arguments carrying message command button name.</param>
        /// <returns>Result object</returns>
        public Result WhatToDoAfterDuplicateRequestCheckFailure( params object[] args)
        {
            Result result = Result.Success;

            if (args[0].ToString().Equals(CmdShowMessageBox.MessageBoxButton.Cancel.ToString()))
            {
                result = ProcessAutoResolveRequestSave();
            }

            return result;
        }

        /// <summary>
        /// This method is called when Add A New Call button is clicked on the
        /// duplicate request applet form. This grabs the new call comments and 
        /// call center operator selection and calls the JS method to close the
        /// form and submit the web page.
        /// </summary>
        /// <returns>Result</returns>
        public Result OnAddANewCall()
        {
            Result result = Result.Success;
            try
            {
                GridState gridState = this.GetControlValue(CONTROL_GRID_DUPLICATE_REQUESTS) as GridState;

                if (gridState != null && gridState.SelectedKey != null)
                {
                    int selectedSRKey = Converter.CastToInt(gridState.SelectedKey);

                    if (selectedSRKey > 0)
                    {
                        result = this.CloseModalView("OnDupicateRequestsClosed", selectedSRKey);
                    }
                }
                else
                {
                    result = this.OpenMessageBox(Translator.Translate(CallCentrePhrases.SelectExistingRequest));
                }
            }
            catch (WelririxException hExp)
            {
                return hExp.Res;
            }
            catch (Exception ex)
            {
                return new Result(0, ResultSeverity.Fatal, ex.Message);
            }

            return result;
        }

        #endregion
    }
}
