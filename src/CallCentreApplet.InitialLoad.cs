/*
 * Loads the call-centre applet's page and the service-request data shown on it. InitialLoad
 * branches on the page name kept in state. For the main page it runs the base load, preloads the
 * tab panes, fills the problem tree, sets defaults and access-based enabling, and saves button
 * client IDs. For the duplicate-requests page it hands off to DuplicateRequestsInitialLoad.
 * LoadServiceRequest fills the shared ServiceRequest component, then fetches six associated
 * collections and adds or removes the associations tab to match. LoadCustomerCall then loads that
 * request's primary caller into the shared CustomerCall component. Smaller helpers search linked
 * requests, refresh or bind grids, and open asset inspections.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.CallCentre;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Incident;
using Welririx.Resources;
using Welririx.CDR.CodeEnforcement;
using Welririx.Billing;

using Welririx.Property;
using Welririx.Search;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.AssetManagement;
using Welririx.WorkManagement;

namespace Welririx.CRM.CallCentre
{
	/// <summary>
	/// Customer Service Applet
	/// </summary>
    public partial class CallCentreApplet : SearchApplet
	{
		/// <summary>
		/// Finds the requests whose linked request number equals the number held in state. Results
		/// are capped at the system's MaximumLookups. odsp stays null if building the schema fails.
		/// </summary>
		private Result SearchLinkedServiceRequest(out DataSetPager odsp)
		{
			Result ret = Result.Success;
			odsp = null;
			
			int srNum = Converter.CastToInt(GetStateValue("ServiceRequestNumber"));

			string VAR_CRM = "CRM";
			string VAR_SERVICE_REQUEST = "ServiceRequest";

			DBOperativeCollection oSelects = new DBOperativeCollection();
			oSelects.Add(new IDOperativeByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".ServiceRequestNumber"));
			oSelects.Add(new IDOperativeByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".RequestType.RequestType"));
			oSelects.Add(new IDOperativeByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".RequestType.RequestDescription"));
			oSelects.Add(new IDOperativeByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".Priority.Code"));
			oSelects.Add(new IDOperativeByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".Responsibility.Code"));
			oSelects.Add(new IDOperativeByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".Inspector.EmployeeID"));


			DBOperativeCollection oWhere = new DBOperativeCollection();
			oWhere.Add(new IDOperativeByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".LinkedServiceRequest.ServiceRequestNumber", ComparisonOperator.EqualsTo, srNum));

			DataSource ds = new DataSource();
			if(ds != null)
			{
				SchemaLoader schl = ServerApplication.GetSchemaLoader(CurrentUser.GetProvider());
				CDBSchema schema = null;
				ret = schl.GenerateSchemaByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".Priority", out schema);
				if(ret.IsSuccess)
				{
					ret = schl.AddToSchemaByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".Responsibility", ref schema);
				}
				if(ret.IsSuccess)
				{
					ret = schl.AddToSchemaByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".Inspector", ref schema);
				}
				if(ret.IsSuccess)
				{
					ret = schl.AddToSchemaByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".RequestType", ref schema);
				}
				if(ret.IsSuccess)
				{
					ret = schl.AddToSchemaByCommonID(VAR_CRM, VAR_SERVICE_REQUEST + ".LinkedServiceRequest", ref schema);
				}
				if(ret.IsSuccess)
				{
					ret = ds.Init(schema, CurrentUser.GetProvider());
				}
				if(ret.IsSuccess)
				{
					ds.MaxRecords = ServerApplication.SysConfig.MaximumLookups;
					ret = ds.Select_AsSingleTable(oSelects, oWhere, null, out odsp);
				}
			}

			return ret;
			
		}


		/// <summary>
		/// Merges the RequestType code with its description (applet only)
		/// Required to remove searching by RequestTypeDescription
		/// </summary>
		/// <param name="oDataTable">Datatable to add RequestType to</param>
		/// <returns>New Datatable with RequestType added</returns>
		private DataTablePager MergeRequestTypeColumn(DataTablePager oDataTable)
		{
            // The joined value is "code - description" when both are present, the only non-empty
            // part when one is present, and null when both are empty. For example, "PH" and
            // "Pothole" give "PH - Pothole", and "" with "Pothole" gives "Pothole".
            const string VAR_PROB = "PROB";			// ProblemCode + ProblemDescription

			// Rows are read from the input table and written to the copy by position, so both
			// tables must keep the same row order.
			DataTablePager oTable = oDataTable.Copy();
			
			// remove original description column
			oTable.Columns.Remove("PROBCODE");
			oTable.Columns.Remove("PROBDESC");

			// add new combined column
			oTable.Columns.Add(VAR_PROB);
			
			// pulling both columns out
			int index = 0;			
			foreach(DataRow r in oDataTable.Rows)
			{
				string code = r["PROBCODE"].ToString();
				string desc = r["PROBDESC"].ToString();
				
				string concat = null;
				if(code.Length > 0)
				{
					concat = code;
				}
				if(desc.Length > 0)
				{
					concat = concat == null ? desc : concat + " - " + desc;
				}
				
				// setting the two columns together in correct column
				oTable.Rows[index][VAR_PROB] = concat;

				index++;
			}
			return oTable;
		}

        /// <summary>
        /// Exceptions from CheckResult and other calls are turned into a returned Result. A
        /// WelririxException gives its own Result, and any other exception becomes an error
        /// carrying its message. Any page name other than the two below does nothing and returns
        /// Success.
        /// </summary>
        protected override Result InitialLoad()
		{
			Result ret = Result.Success;

            try
			{
				const string callCentrePage = "CallCentre.aspx";
                const string duplicateRequestsPage = "DuplicateRequests.aspx";
				string currentPage = (string)GetStateValue(STATE_VARIABLE_CURRENT_DISPLAY_PAGE);

				if(currentPage == callCentrePage)
				{
				// The base load must succeed before the controls below are looked up.
				ret = base.InitialLoad();
                CheckResult(ret, "Doing initial load");

				GroupBox gb = (GroupBox) FindControl("gbRightPanel");
                if(gb != null)
				{
					this.SaveStateValue("GBRightPanelID",gb.ClientID);
				}
				// check the config
				VerifyConfig();

				//Pre-load tab
				PreloadTabPane(CONTROL_TABPANE_CALLCENTRE);
				PreloadTabPane(CONTROL_TABPANE_CONTACTS);
				PreloadTabPane(CONTROL_TABPANE_COMMENTS);
				PreloadTabPane(CONTROL_TABPANE_COMMENTS1);
				PreloadTabPane(CONTROL_TABPANE_JOBSLIST);
				PreloadTabPane(CONTROL_TABPANE_PROBLEMDETAILS);

				DisbleNonEditableControlsOnLoad();

				//Load problem details (tree)
				ret = LoadProblemDetailsProblemTree();
				CheckResult(ret, "Load the problem detail information");
				// Hide and remove columns, if required

				// hide/remove open work order key if not licensed for work management
				Grid g = (Grid)FindControl(CONTROL_SEARCH_GRID);
				GridColumn gr = (GridColumn)FindControl(CONTROL_GRID_COLUMN_OPEN_WO);
				// The open work order column is removed only when both controls exist and the user
				// lacks the work management licence.
				if(g != null && gr != null && !CurrentUser.HasLicense(m_licWorkMgmt))
				{
					g.Columns.Remove(gr);
				}

				// default userid in taken by
				ret += base.SetControlValue(CONTROL_EDITBOX_TAKEN_BY, 
					this.CurrentUser.Employee.EmployeeID != null ? this.CurrentUser.Employee.EmployeeID : "");


				ret = Rule_swapPages(UCC_PAGE_HOMEPAGE);
				CheckResult(ret, "Loading Home Page.");

				// save client-id, only because the UCC mint id won't work
				Button btnFromAddress = (Button)FindControl(CONTROL_BUTTON_FROM_ADDRESS);
				if(btnFromAddress != null)
				{
					// Button client IDs are kept in state under the button constants' names.
					this.SaveStateValue(CONTROL_BUTTON_FROM_ADDRESS, btnFromAddress.ClientID);
				}

				// save client-id, only because the UCC mint id won't work
				Button btnFromContact = (Button)FindControl(CONTROL_BUTTON_FROM_CONTACT);
				if(btnFromContact != null)
				{
					this.SaveStateValue(CONTROL_BUTTON_FROM_CONTACT, btnFromContact.ClientID);
				}

				LoadUserControlContainer(CONTROL_UCC_LOCATION, PagePath+TAB_PAGE_ADDRESS);
                // Disable the Problem Code Field based on Loggon Role Access Right
                //'Edit Request Type"	AI
                if (CurrentUser.HaveAccRight(PATH_TO_EDIT_REQUEST_TYPE_ACCESS_ITEM) == true)
                {
                    // The problem code box is enabled only for users holding the edit-request-type
                    // access right.
                    EditBox otxtProblemCode = (EditBox)FindControl((GetDecoratedName(CONTROL_EDITBOX_PROBLEM_CODE_IN_PROBLEM_DETAILS_PANEL)));
                    if (otxtProblemCode != null)
                    {
                        otxtProblemCode.Enabled = true;
                    }
                }

				//Hide the Association Tab Pane if there is no Associated Service Request to this Request
				SetComponentVisibilityInAssociationTab();

				//	set the hot keys up for this pane overriding the default behavour that assumes the first one
				ret += Page.AddCommand(new CmdSetTabHotKeys(CONTROL_TABPANE_CALLCENTRE));

				}
				else if(currentPage == duplicateRequestsPage)
				{
					ret = DuplicateRequestsInitialLoad();
				}
			}
			catch(WelririxException e)
			{
				return e.Res;
			}
			catch(Exception e) 
			{
				return new Result(0, ResultSeverity.Error, e.Message);
			}

			return ret;
		}

		/// <summary>
		/// loop up service request with current srn
		/// </summary>
		/// <returns>Result</returns>
		public Result ReloadServiceRequest()
    {
        Result ret = Result.Success;

        IServiceRequest sreq = (IServiceRequest)CompList.GetByID("ServiceRequest");
        // Only existing requests, numbered above 1, are reloaded. The saved flag is set even when
        // one of the loads fails.
        if(sreq != null && sreq.ServiceRequestNumber > 1)
        {
            ret = LoadServiceRequest(sreq.ServiceRequestNumber);
            if(ret.IsSuccess)
            {
                ret = LoadCustomerCall();
            }
            if(ret.IsSuccess )
            {
                ret = ReloadPrimaryCallTabDetail();
            }

            SaveStateValue(STATE_VARIABLE_CURRENT_SR_SAVED, true);
        }
        return ret;
    }

		private Result LoadServiceRequest()
		{
			// -1 tells the overload to take the request number from state.
			return LoadServiceRequest(-1);
		}

        /// <summary>
        /// A negative number means use the number in state. If state has none, the component keeps
        /// its current number. On a successful load the number is saved to state and the comments
        /// are moved. The associated collections are then fetched even if the load failed. The
        /// associations tab is added only when the combined Result succeeds and totalCount is above
        /// 0; otherwise it is removed.
        /// </summary>
        private Result LoadServiceRequest(int srnumber)
        {
            Result ret = Result.Success;

            IServiceRequest sreq = (IServiceRequest)CompList.GetByID("ServiceRequest");
            if(sreq != null)
            {
				if(ret.IsSuccess)
                {
					if(srnumber < 0)
					{
						if(GetStateValue("ServiceRequestNumber") != null )
						{
							sreq.ServiceRequestNumber = Welririx.Core.Converter.CastToInt(GetStateValue("ServiceRequestNumber"));
						}
					}
					else
					{
						sreq.ServiceRequestNumber = srnumber;
					}

                    ret += sreq.LoadByKey();
                    if(ret.IsSuccess)
                    {
                        SaveSelectedServiceRequestToState(sreq.ServiceRequestNumber);
                        // Move the Service Request Comments to Problem Tab Comments
						MoveSRCommentsToProblemTabComments();
					}

					IServiceRequestCollection oLinkedServiceRequests =
						(IServiceRequestCollection) CompList.GetByID(BOUND_LINKED_SERVICE_REQUESTS);
					IAssetInspectionServiceRequestCollection oAssetInspections =
						(IAssetInspectionServiceRequestCollection) CompList.GetByID(m_AssetInspectionServiceRequestCollection);
					IWorkOrderCollection oWorkOrders =
						(IWorkOrderCollection) CompList.GetByID("WorkOrders");
					ICaseCollection oCases =
						(ICaseCollection) CompList.GetByID(m_CaseCollection);
					IOOCServiceRequestCollection oOneOffCharges =
						(IOOCServiceRequestCollection) CompList.GetByID(m_OOCServiceRequestCollection);
					IIncidentCollection oIncidents =
						(IIncidentCollection) CompList.GetByID(BOUND_INCIDENTS);
					int totalCount = 0;
					
					// The six collections are passed by ref and may be replaced before they are
					// bound to their grids below.
					ret += sreq.GetAssociatedComponentCollections(
						ref oLinkedServiceRequests,
						ref oWorkOrders,
						ref oAssetInspections,
						ref oCases,
						ref oOneOffCharges,
						ref oIncidents,
						ref totalCount);

					if (ret.IsSuccess && totalCount > 0)
					{
						// Add the tab
						ret = AddAssociationsTab();
                        if (ret.IsSuccess)
						{
							// Add data to all the grids
							ret += AddDataToAssociatedGrid(m_LinkedRequest_Grid_ID, oLinkedServiceRequests);
							ret += AddDataToAssociatedGrid(m_WorkOrdersGrid, oWorkOrders);
							ret += AddDataToAssociatedGrid(m_AssetInspGrid, oAssetInspections);
							ret += AddDataToAssociatedGrid(m_Case_Grid_ID, oCases);
							ret += AddDataToAssociatedGrid(m_OneOffChargeGrid, oOneOffCharges);
							ret += AddDataToAssociatedGrid(m_IncidentGrid, oIncidents);

							//Hide if none in the associations tab pane
							SetComponentVisibilityInAssociationTab();

						}
					}
					else
					{
						RemoveAssociationsTab();
					}
				}
            }
            else
            {
                ret += HandleSessionExpiration();
            }

            return ret;
        }
		
		/// <summary>
		/// Only add the tab if it hasn't been added already
		/// </summary>
		private Result AddAssociationsTab()
		{
			// The state flag "AssociationsTabAdded" makes the tab commands run only once. The tab
			// is added, filled with the associations page, and its child controls are preloaded.
			// The flag is set only after every step has passed CheckResult.
			Result ret = Result.Success;
			
			bool assAdded = (bool)GetStateValue("AssociationsTabAdded");
			if (assAdded == false)
			{
				ret += Page.AddCommand(new CmdAddTab(
					CONTROL_TABPANE_CALLCENTRE, 
					TAB_PAGE_ID_ASSOCIATIONS,
					"AssociationsTab",  
					"CRM/15x13_Associated.gif", 
					0, 
					VContext.InstanceId,
					this.GetType().ToString(),
					""));
				
				CheckResult(ret);

                CmdFillTab assTab = new CmdFillTab(
					GetDecoratedName(CONTROL_TABPANE_CALLCENTRE), 
					"AssociationsTab",
					this.PagePath+TAB_PAGE_ASSOCIATIONS,
					false,
					"");

				ret += Page.AddCommand(assTab);
				
				CheckResult(ret);

				ret += assTab.PreloadChildControls();

				CheckResult(ret);

				this.SaveStateValue("AssociationsTabAdded",true);

			}
			return ret;
		}

		private Result AddDataToAssociatedGrid(string gridid, object oList)
		{
			Result ret = Result.Success;

			// A null collection is skipped. When the grid control is not found, the method
			// refreshes its GridState instead of binding the data.
			if (oList != null)
			{
				string ctrlid = GetDecoratedName(gridid);
				if (ctrlid != null && ctrlid.Length > 0)
				{
					Grid g = (Grid)FindControl(ctrlid);
					if (g != null)
					{
						ret = g.AddData(oList);
					}
					else
					{
						RefreshGrid(gridid);
					}
				}
			}
			return ret;
		}

		private Result LoadCustomerCall()
		{
			Result ret = Result.Success;

			// When AddCallEventKey is nonzero, the configured event runs before the call is
			// cleared. The call and its agency children are then cleared. The first customer call
			// flagged as primary on the request is loaded, and its comments are moved. If no call
			// is primary, the component stays cleared.
			ICustomerCall cc = (ICustomerCall)CompList.GetByID("CustomerCall");

			IServiceRequest sreq = (IServiceRequest)CompList.GetByID("ServiceRequest");

			object sreq2 = sreq;

			if(cc != null)
			{
				// Invoke the event to populate the call with data
				if(this.Config.AddCallEventKey != 0)
				{
					ret = ServerApplication.InvokeSpecificEvent(
						Config.AddCallEventKey
						,CurrentUser
						,out sreq2
						,cc);
					CheckResult(ret);
				}

				ret = cc.Clear();
				ret += cc.ClearAgencyChildren();
				if(ret.IsSuccess)
				{
					if(sreq != null)
					{
						foreach(ICustomerCall j in sreq.CustomerCalls)
						{
							if(j.IsPrimaryCaller)
							{
								cc.CustomerCallKey = j.CustomerCallKey;
								ret = cc.LoadByKey();
								if(!ret.IsSuccess)
									break;
								// Move the Customer Comments to Problem Tab Comments
								MoveCustomerCommentsToProblemTabComments();
								
								break;
							}
						}
						
					}
					else
					{
						ret = HandleSessionExpiration();
					}
				}
			}
			else
			{
				ret = HandleSessionExpiration();
			}
			return ret;
		}

		public Result RefreshGrid(string gridid)
		{
			Result ret = Result.Success;

			// Does nothing and returns Success when the name is empty or no GridState is stored
			// for it.
			string ctrlid = GetDecoratedName(gridid);
			if (ctrlid != null && ctrlid.Length > 0)
			{
				GridState gs = GetControlValue(ctrlid) as GridState;
				if (gs != null)
				{
					ret = gs.Refresh(true);
				}
			}
			return ret;
		}

		public void SetGridVisibility(string gridid, bool visible)
		{
                       Grid g = (Grid)FindControl(GetDecoratedName(gridid));
                       if (g != null)
		       {
				 g.Visible = visible;
		       }
		}

		public Result OpenAssetInspInfoViewer(Object key)
		{
			Result ret = Result.Success;

			IServiceRequest sr = CompList.GetByID("ServiceRequest") as IServiceRequest;
			// The key must be a boxed int. The applet moniker is chosen from the inspection's
			// asset type with "S", and the applet is given the inspection number.
			if(sr != null && key != null && key is int)
			{
				IAssetInspection ai = (IAssetInspection)NewComponent("Welririx.AssetManagement.AssetInspection", this.CurrentUser);
				ai.CommonInspectionKey = (int)key;
				ret = ai.LoadByKey();
				if(ret.IsSuccess)
				{
					string AInspAppletName = Welririx.AssetManagement.BaseClassUtil.GetAssetInspectionAppletMoniker(ai.AssetType.AssetType, "S");
					ret = base.CallChildApplet(AInspAppletName, new EventDelegate(AssetInspClose),
						new object[] {ai.InspectionNumber});

				}
			}
			return ret;
		}

		public Result AssetInspClose(params Object[] key)
		{
			// This callback does nothing and always reports Success.
			return Result.Success;
		}

		private Result PerformSearchByCustomQuery(ref DBOperativeCollection oSelects, ref DBOperativeCollection oWhere, int addrkey, int primaryCallerKey,
			 double radius, DateTime minDate, out DataTablePager dtp)
		{
			// Forwards to the full overload with true as its last argument.
			return this.PerformSearchByCustomQuery(ref oSelects, ref oWhere, addrkey, primaryCallerKey, radius, minDate, out dtp, true);
		}
    }
}
