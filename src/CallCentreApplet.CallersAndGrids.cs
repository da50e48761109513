/*
 * Covers the call-centre applet's work after a duplicate-request check: adding the current caller
 * to an existing service request, opening the caller popup, and deleting callers. It also fills
 * the caller and duplicate grids and drives the auto-resolve save. Most methods work on the
 * "ServiceRequest" and "CustomerCall" components held in CompList and on session state such as
 * "ServiceRequestNumber", the call start time and the current-SR-saved flag. Several methods call
 * HandleSessionExpiration when a shared component is missing. Steps chain on Result, so each later
 * load or save runs only while the one before it reported success. A grid is found either as a
 * live control or as a GridState whose control-value key ends with the grid's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Business;
using Welririx.Core.AccessControl;
using Welririx.Resources;
using Welririx.Search;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Collections;
using System.Web;
using Welririx.CRM;
using Welririx.Property;

using System.Web.UI.WebControls;
using Welririx.AssetManagement;

namespace Welririx.CRM.CallCentre
{
	public partial class CallCentreApplet : SearchApplet
	{
		/// <summary>
		/// CancelDuplicateRequests passes this method's name to CloseModalView. With no arguments
		/// it carries on with ProcessAutoResolveRequestSave. With a request number it attaches the
		/// current call to that existing request as one more caller, instead of saving a new
		/// request.
		/// </summary>
		public Result OnDupicateRequestsClosed( params object[] args )
		{
			Result oResult = Result.Success;

			if ( args.Length == 0)
			{
				oResult = ProcessAutoResolveRequestSave();
			}
			else
			{
				int nSRNumber = Converter.CastToInt( args[0] );
				// A number of zero or less skips all work, and the method returns Success.
				if ( nSRNumber > 0 )
				{
					IServiceRequest srReq = null;
					// The shared ServiceRequest component is reloaded with the chosen request. If
					// that load fails, srReq stays null and the method goes to the
					// session-expiration branch below.
					oResult = LoadServiceRequest( nSRNumber );
					if ( oResult.IsSuccess )
					{
						srReq = (IServiceRequest) CompList.GetByID( "ServiceRequest" );
					}
					
					ICustomerCall oCustCall = (ICustomerCall)CompList.GetByID( "CustomerCall" );
					// This runs before the null check, so it runs even when the session-expiration
					// branch follows.
					SetCallerComments();

					if ( srReq != null && oCustCall != null )
					{
						// The call counter goes up by one. The call is flagged as neither initial
						// nor primary, so SearchOtherCustomerCall, which filters on
						// IsPrimaryCaller being false, lists it among the other callers.
						srReq.ProcessCollectionsRecursively = true;
						srReq.NumberOfCallsReceived = (short) ( srReq.NumberOfCallsReceived + 1);
						oCustCall.IsInitialCaller = false;
						oCustCall.IsPrimaryCaller = false;

						oResult = srReq.RequestType.LoadByKey();
						// The save happens only when the request type loads and finds data.
						// Otherwise the save is skipped, and the reload steps below still run if
						// that Result reports success.
						if ( oResult.IsSuccess && !oResult.IsNoDataFound )
						{
							// If the request has no taker (null or blank ID), the current user
							// becomes the taker of both the request and the call. Otherwise the
							// call takes the request's taker.
							if (srReq.TakenBy.EmployeeID == null || srReq.TakenBy.EmployeeID.Trim() == "")
							{
								srReq.TakenBy = CurrentUser.Employee;
								oCustCall.TakenBy.EmployeeID = CurrentUser.Employee.EmployeeID;
							}
							else
							{
								oCustCall.TakenBy.EmployeeID = srReq.TakenBy.EmployeeID;
							}

							// Both the call and the local key start at 1. If GetContactKey fails,
							// the call keeps 1.
							int nContactKey = oCustCall.Contact.ContactKey = 1;
							if ( oResult.IsSuccess )
								oResult = GetContactKey( out nContactKey, false ) ;
							if ( oResult.IsSuccess )
								oCustCall.Contact.ContactKey = nContactKey;

							if ( oCustCall.CallDateTime == DateTime.MinValue)
								oCustCall.CallDateTime = ServerApplication.GetDateNow();
			
							// The duration is the whole seconds between the start time kept in
							// state and now. For example, a start of 10:00:00 and a current time
							// of 10:02:30 give 150.
							DateTime StartTime = (DateTime) GetStateValue(m_CallStartTime);
							long sCount = ((System.DateTime.Now.Ticks - StartTime.Ticks) / TimeSpan.TicksPerSecond);
							oCustCall.CallDuration = Converter.CastToInt( sCount );
							// This saves the request and the new call together. The request's
							// collections are processed recursively, as set above.
							oResult = srReq.SaveSubmittedRequestAndCustCall( oCustCall );
						}
						if ( oResult.IsSuccess )
							oResult = LoadCustomerCall();
						if ( oResult.IsSuccess )
							oResult = LoadExistingRequestForAddingCallerFromDuplicateRequestCheck( srReq.ServiceRequestNumber );
						if ( oResult.IsSuccess )
							oResult = ReloadPrimaryCallTabDetail();		
				
						// The saved flag is set and the controls are toggled whatever the save
						// returned. AddCustomerCall checks this flag before it opens the caller
						// popup.
						SaveStateValue( STATE_VARIABLE_CURRENT_SR_SAVED, true );
						ToggleNonEditableControls();
					}
					else
					{
						oResult = HandleSessionExpiration();
					}
				}
			}

			return oResult;
		}

		public void CancelDuplicateRequests()
		{
			CloseModalView("OnDupicateRequestsClosed");
		}

		/// <summary>
		/// Builds a six-column table with one row per request in the collection, and always returns
		/// Success. The request type column joins the code and the description, so "PH" and
		/// "Pothole" give "PH - Pothole". The address column holds the text written by
		/// Address.AsString.
		/// </summary>
		private Result ConvertToDataTable( IServiceRequestCollection oServiceRequestCol, out DataTable dtData )
		{
			Result oResult = Result.Success;

			dtData = null;

			dtData = new DataTable();

			DataColumn dtcol;

			dtcol = new DataColumn();
			dtcol.DataType = System.Type.GetType("System.Int32");
			dtcol.ColumnName = "ServReqNo";
			dtcol.Caption = "ServReqNo";
			dtData.Columns.Add( dtcol );

			dtcol = new DataColumn();
			dtcol.DataType = System.Type.GetType("System.String");
			dtcol.ColumnName = "RequestType";
			dtcol.Caption = "RequestType";
			dtData.Columns.Add( dtcol );

			dtcol = new DataColumn();
			dtcol.DataType = System.Type.GetType("System.DateTime");
			dtcol.ColumnName = "RequestDate";
			dtcol.Caption = "RequestDate";
			dtData.Columns.Add( dtcol );

			dtcol = new DataColumn();
			dtcol.DataType = System.Type.GetType("System.String");
			dtcol.ColumnName = "Priority";
			dtcol.Caption = "Priority";
			dtData.Columns.Add( dtcol );

			dtcol = new DataColumn();
			dtcol.DataType = System.Type.GetType("System.String");
			dtcol.ColumnName = "Resp";
			dtcol.Caption = "Resp";
			dtData.Columns.Add( dtcol );

			dtcol = new DataColumn();
			dtcol.DataType = System.Type.GetType("System.String");
			dtcol.ColumnName = "Address";
			dtcol.Caption = "Address";
			dtData.Columns.Add( dtcol );

			DataRow row;

			foreach ( IServiceRequest srReq in oServiceRequestCol  )
			{
				row = dtData.NewRow();
				row["ServReqNo"] = srReq.ServiceRequestNumber;
				row["RequestType"] = srReq.RequestType.RequestType  + " - " + srReq.RequestType.RequestDescription;
				row["RequestDate"] = srReq.InitiatedDateTime;
				row["Priority"] = srReq.Priority.Code;
				row["Resp"] = srReq.Responsibility.Code;
				// The address column gets whatever AsString writes into this string. The Result of
				// AsString is not checked.
				string addreString = "";
				srReq.Address.AsString( out addreString );
				row["Address"] = addreString ;
				dtData.Rows.Add( row );
	
			}
			
		
			return oResult;
		}

		private Result ValidateAddress()
		{
			return ValidateChildControl( ADDRESS_CONTROL_MONIKER );

		}

		/// <summary>
		/// Unlike ValidateChildControl, this method passes true, true and the applet name to the
		/// contact child's OnValidate. If the contact child is not found, it counts as valid.
		/// </summary>
		private Result ValidateContact()
		{
			string sContactChildMoniker = "Welririx.Resources.ContactControlApplet"; 
			Result oRes= Result.Success;
			VisualDelegate oAppletCtrl = FindChild( sContactChildMoniker );
			
			if ( oAppletCtrl != null )
			{
				oRes = CallChildApplet( oAppletCtrl, "OnValidate", true, true, "CallCentreApplet"  );
			}
			return oRes;
		}

		/// <summary>
		/// A child that FindChild does not return is treated as valid, and the method returns
		/// Success.
		/// </summary>
		private Result ValidateChildControl( string sChildMoniker )
		{
			Result oRes= Result.Success;
			VisualDelegate oAppletCtrl = FindChild( sChildMoniker );
			
			if ( oAppletCtrl != null )
			{
				oRes = CallChildApplet( oAppletCtrl, "OnValidate", (object[]) null );
			}
			return oRes;
		}

		/// <summary>
		/// Builds a new Address component keyed by the address control's current primary key, so an
		/// address the user just created is picked up. When the control has no key, the key stays
		/// 1. Failures go through CheckResult and are not returned.
		/// </summary>
		private IAddress GetAddress()
		{

			//Ensure to get the new address when user create a new address.

			int nAddressKey;
			Result oResult;
			oResult = GetAddressKey(out nAddressKey);
			CheckResult(oResult);
			IAddress Addr = (IAddress) NewComponent( "Welririx.Property.Address", CurrentUser);
			Addr.PrimaryKey = nAddressKey;

			oResult = Addr.LoadByKey();
			CheckResult(oResult);
			return Addr;
		}

		
		/// <summary>
		/// Always returns Success. The key defaults to 1 when the address child or its PrimaryKey
		/// is missing.
		/// </summary>
		private Result GetAddressKey( out int nAddressKey)
		{
			Result oResult = Result.Success;
			nAddressKey = 1;

			if ( oResult.IsSuccess && !oResult.IsNoDataFound )
			{
				object oAdrKey = GetChildDelegatePrimaryKey( ADDRESS_CONTROL_MONIKER );
				if ( oAdrKey != null )
				{
					nAddressKey = Converter.CastToInt( oAdrKey );
				}
 			}
			return oResult;
		}

		
		#region DelegateUtilities
		
		/// <summary>
		/// Returns null when the child is not found or has no PrimaryKey. Any exception is shown
		/// with OpenErrorBox, and null is returned.
		/// </summary>
		protected object GetChildDelegatePrimaryKey( string strChildDelegateMoniker )
		{
			object oPrimaryKey = null;

			try
			{
				VisualDelegate oChildApplet = FindChild(strChildDelegateMoniker);
				if (oChildApplet != null)
				{
					object oChildKey = GetDelegateProperty( oChildApplet, "PrimaryKey" );
					if ( oChildKey != null )
					{
						oPrimaryKey = oChildKey;
					}
				}
			}
			catch (Exception oEx)
			{
				OpenErrorBox(oEx);
			}
			return oPrimaryKey;
		}

		#endregion

		/// <summary>
		/// Picks the request's address in this order: the key passed in, then the asset's address,
		/// then the parcel's address, and only when the parcel has exactly one address link. A key
		/// of 1 or less counts as unset. For example, if nAddressKey is 1 and the asset address key
		/// is 57, the request gets 57. If the parcel has two links, the address is left unchanged.
		/// </summary>
		private Result AssignAddressKey(int nAddressKey)
		{
			Result oResult = Result.Success;
			IServiceRequest oSr = (IServiceRequest) CompList.GetByID( "ServiceRequest" );

			if ( oSr != null )
			{
				// The asset and the parcel are loaded only when they have a key above 1. A failed
				// asset load also stops the parcel load.
				if ( oSr.Asset.AssetKey > 1 )
				{
					oResult = oSr.Asset.Load();
				}

				if ( oResult.IsSuccess && oSr.Parcel.ParcelKey > 1 )
				{
					oResult = oSr.Parcel.Load();
				}

				if ( oResult.IsSuccess )
				{
					int oAssetAdrKey = oSr.Asset.Address.AddressKey;
					int oParcelAdrKey = 1;
					int oParcelKey = oSr.Parcel.ParcelKey;
					if (nAddressKey > 1)
					{//there is another address key fromother applets
						oSr.Address.AddressKey = nAddressKey;
					}
					else if ( oAssetAdrKey > 1 )//from asset
					{
						oSr.Address.AddressKey = oAssetAdrKey;
					}
					else if ( oParcelKey > 1 && oSr.Parcel.AddressParcelLinks.Count == 1) //from parcel, there is only one address
					{
						// Count is exactly 1 here, so this loop reads the single linked address.
						foreach(IAddressParcelLink lnk in oSr.Parcel.AddressParcelLinks)
						{
							oParcelAdrKey = lnk.Address.AddressKey;
						}
						oSr.Address.AddressKey = oParcelAdrKey;
					}
				}
			}
			return oResult;
		}

		/// <summary>
		/// An unloaded request is searched for first from the problem details. The viewer opens
		/// only if that search leaves the request loaded.
		/// </summary>
		public Result OpenSRInfoViewer() 
		{
			Result oResult = Result.Success;
			
			IServiceRequest oSr = CompList.GetByID( "ServiceRequest" ) as IServiceRequest;
			if ( oSr != null )
			{
				if ( !oSr.IsLoaded )
				{
					oResult = SearchUsingProblemDetails();
					CheckResult( oResult );
				}
				if ( oSr.IsLoaded )
				{
					oResult = OpenInfoViewer( oSr, "" );
				}
			}
			else
			{
				oResult = HandleSessionExpiration();
			}
			return oResult;
		}

		/// <summary>
		/// The view is closed only after the message box opens successfully.
		/// </summary>
		protected Result HandleSessionExpiration()
		{
			Result oResult = Result.Success;
			oResult = OpenMessageBox( "Your session has expired.");
			if ( oResult.IsSuccess )
			{
				oResult = CloseView();
			}
			return oResult;
		}

		/// <summary>
		/// Refuses to open the caller popup until the current request has been saved. Otherwise it
		/// passes the popup the request number and a call key of 0, where EditCustomerCall passes
		/// an existing key. ReloadCustomerCallDelegate is passed as the callback that refreshes the
		/// tab.
		/// </summary>
		public Result AddCustomerCall()
		{
			Result oResult = Result.Success;
			
			if (!(bool) GetStateValue(STATE_VARIABLE_CURRENT_SR_SAVED))
			{
				string oMsg = "Save the primary caller’s information before you add another caller."; // default string
				// The English text is the default passed by ref to LoadLocalString. The Result of
				// that lookup is replaced by the message box's Result.
				oResult = LoadLocalString(ref oMsg, "SaveBeforeAddingAnotherCaller");
				oResult = OpenMessageBox(oMsg);
				return oResult;
			}
			int oSrKey = Converter.CastToInt(GetStateValue("ServiceRequestNumber"));
			int oCallKey = 0;
			ArrayList oSelectedKey = new ArrayList(); //contains ServiceRequestNumber and CallKey
			oSelectedKey.Add(oSrKey);
			oSelectedKey.Add(oCallKey);
			oResult = CallChildApplet("Welririx.CRM.CallCentre.CustomerCallPopupApplet", new EventDelegate(ReloadCustomerCallDelegate), oSelectedKey);

			return oResult;
		}

		public Result EditCustomerCall(params object[] keys)
		{
			Result oResult = Result.Success;
			/*keys[0] contains CustomerCallKey*/

			int oSrKey = Converter.CastToInt(GetStateValue("ServiceRequestNumber"));
			// keys[0] must be present. The popup gets the same two-item list as in
			// AddCustomerCall.
			int oCallKey = Converter.CastToInt(keys[0]);
			ArrayList oSelectedKey =  new ArrayList();
			oSelectedKey.Add(oSrKey);
			oSelectedKey.Add(oCallKey);
			oResult = CallChildApplet("Welririx.CRM.CallCentre.CustomerCallPopupApplet", new EventDelegate(ReloadCustomerCallDelegate), oSelectedKey);

			return oResult;
		}

		/// <summary>
		/// Deletes the caller marked for deletion in the other-calls grid, then searches again and
		/// reloads that grid. Only the first entry of DeletedKeys is used. If the grid state is not
		/// found, or the call does not load, the method returns without changes.
		/// </summary>
		public Result DeleteCustomerCall(params object[] keys)
		{
			Result oResult = Result.Success;

			String ControlName = GetControlName(m_OtherCalls_Grid_ID);

			if (ControlName != null && ControlName.Length > 0)
			{
				GridState gridState = GetControlValue(ControlName) as GridState;
				if (gridState != null)
				{
					int CallKey = Converter.CastToInt(gridState.DeletedKeys[0]);

					ICustomerCall oCall = (ICustomerCall) NewComponent("Welririx.CRM.CustomerCall", CurrentUser);
					if (oCall != null)
					{
						oCall.CustomerCallKey = CallKey;
						oResult = oCall.LoadByKey();
						if (oResult.IsSuccess && !oResult.IsNoDataFound)
						{
							oResult = oCall.DeleteCustomerCall();
							if (oResult.IsSuccess)
							{
								int oSrKey = Converter.CastToInt(GetStateValue("ServiceRequestNumber"));
								DataSetPager oDataSetPager = null;
								oResult = SearchOtherCustomerCall(oSrKey, out oDataSetPager);
								if (oResult.IsSuccess && oDataSetPager != null)
								{
									oResult = LoadDataTableToGrid(oDataSetPager.Tables[0], m_OtherCalls_Grid_ID);
								}
							}
						}
					}
				}
			}
			
			return oResult;
		}

		/// <summary>
		/// Empties the bound table and refreshes the grid. When no matching control value or data
		/// exists, it does nothing and returns Success.
		/// </summary>
		private Result ClearGrid(string sGridName)
		{
			Result oResult = Result.Success;

			String ControlName = GetControlName(sGridName);
			if (ControlName!=null && ControlName != "" && ControlName.Length>0)
			{
				GridState gridState = GetControlValue(ControlName) as GridState;
				if(gridState != null && gridState.Data != null)
				{
					gridState.Data.Table.Clear();
					gridState.Refresh(true);
				}
			}
			return oResult;
		}

		/// <summary>
		/// A live Grid control is preferred. A failed lookup or cast is swallowed, and the method
		/// then falls back to the GridState found through GetControlName.
		/// </summary>
		private Result LoadDataTableToGrid( DataTablePager oDataTable, string sGridName)
		{
			Result oResult = Result.Success;

			GridState oGridState = null;

			if ( oDataTable != null)
			{
				Welririx.UI.Web.Controls.Grid oGrid = null;
				try
				{
					oGrid = (Welririx.UI.Web.Controls.Grid)FindControl( sGridName );
				}
				catch(Exception)
				{
				}
				if (oGrid != null)
				{
					oResult = oGrid.AddData(oDataTable);
				}
				else
				{
					String ControlName = GetControlName(sGridName);
					if (ControlName!=null && ControlName != "" && ControlName.Length>0)
					{
						oGridState = GetControlValue(ControlName) as GridState;
						if(oGridState != null)
						{
							oResult = oGridState.AddData( oDataTable );            
						}
					}
				}
			}
			return oResult;
		}

		/// <summary>
		/// Works like the pager overload, and in addition removes the HISTKEY column when the user
		/// lacks the work management licence. The loop breaks right after Remove, so enumeration
		/// does not continue over the changed collection.
		/// </summary>
		private Result LoadDataTableToGrid( DataTable oDataTable, string sGridName )
		{
			Result oResult = Result.Success;

			GridState oGridState = null;
			if (oDataTable != null) 
			{
				Welririx.UI.Web.Controls.Grid oGrid = null;
				try
				{
					oGrid = (Welririx.UI.Web.Controls.Grid)FindControl(sGridName);					
				}
				catch(Exception)
				{
				}
				if (oGrid != null)
				{
					oResult = oGrid.AddData(oDataTable);
					if (!CurrentUser.HasLicense(m_licWorkMgmt))
					{
						foreach(GridColumn col in oGrid.Columns)
						{
							if (col.Bind=="HISTKEY")
							{
								oGrid.Columns.Remove(col);
								break;
							}
						}
					}
				}
				else
				{
					String ControlName = GetControlName(sGridName);
					if (ControlName!=null && ControlName != "" && ControlName.Length>0)
					{
						oGridState = GetControlValue(ControlName) as GridState;
						if(oGridState != null)
						{
							oResult = oGridState.AddData( oDataTable );   
							if (!CurrentUser.HasLicense(m_licWorkMgmt))
							{
								foreach(GridColumn col in oGridState.Columns)
								{
									if (col.Bind=="HISTKEY")
									{
										oGridState.Columns.Remove(col);
										break;
									}
								}
							}
						}
					}
				}
			}
			return oResult;
		}

		/// <summary>
		/// Scans every key of VContext.ControlValues and returns the first key the enumerator
		/// yields that ends with sName. It returns "" when none match. For example,
		/// "pane_ebCallDuration" matches "ebCallDuration". If several keys share the suffix, which
		/// one wins depends on the enumeration order.
		/// </summary>
		private string GetControlName(string sName)
		{
			string sControl = "";
			System.Collections.IDictionaryEnumerator controlValueEnumerator = this.VContext.ControlValues.GetEnumerator();
			if (controlValueEnumerator != null)
			{
				while(controlValueEnumerator.MoveNext())
				{
					if(controlValueEnumerator.Key.ToString().EndsWith(sName))
					{
						sControl = controlValueEnumerator.Key.ToString();
						break;
					}
				}
			}
			return sControl;
		}

		/// <summary>
		/// This is the popup callback used by AddCustomerCall and EditCustomerCall. It reloads the
		/// request by its number in state, then the primary call, then the tab fields.
		/// </summary>
		public Result ReloadCustomerCallDelegate(params object[] objParams)
		{
			Result oResult = Result.Success;

			oResult = LoadServiceRequest();
			if ( oResult.IsSuccess )
				oResult = LoadCustomerCall();
			if ( oResult.IsSuccess )
				oResult = ReloadPrimaryCallTabDetail();					
			
			return oResult;
		}

		/// <summary>
		/// Writes straight to the EditBox controls when FindControl returns them. An EmployeeID of
		/// "1" or "" counts as no taker. The duration in seconds is shown through TimeSpan, so 150
		/// displays as "00:02:30".
		/// </summary>
		private Result LoadPrimaryCallTabDetail()
		{
			Result oResult = Result.Success;

			ICustomerCall oCustCall = (ICustomerCall) CompList.GetByID( "CustomerCall" );

			if ( oCustCall != null )
			{
				EditBox ebCallTakenByName = (EditBox) FindControl("ebCallTakenByName");
				if ( ebCallTakenByName != null )
				{
					if(oCustCall.TakenBy!=null && oCustCall.TakenBy.EmployeeID != "1" && oCustCall.TakenBy.EmployeeID != "")
					{
						ebCallTakenByName.Text = oCustCall.TakenBy.Contact.Identity.FirstName + " " + oCustCall.TakenBy.Contact.Identity.LastName;
					}
				}

				EditBox ebCallDuration = (EditBox) FindControl("ebCallDuration");
				if ( ebCallDuration != null )
				{
					TimeSpan time = new TimeSpan(0,0,0,oCustCall.CallDuration);
					ebCallDuration.Text = time.ToString();
				}

				int nServiceRequestNumber = Converter.CastToInt(GetStateValue("ServiceRequestNumber"));
				DataSetPager oDataSetPager = null;
				oResult = SearchOtherCustomerCall(nServiceRequestNumber, out oDataSetPager);
				if (oResult.IsSuccess && oDataSetPager != null)
				{
					oResult = LoadDataTableToGrid(oDataSetPager.Tables[0], m_OtherCalls_Grid_ID);
				}

			}
			else
			{
				oResult = HandleSessionExpiration();
			}

			return oResult;
		}

		/// <summary>
		/// Does the same job as LoadPrimaryCallTabDetail, but through control values found by name.
		/// It shows a single space when there is no taker. It also reloads the contact, the address
		/// and the owner status before refreshing the other-calls grid.
		/// </summary>
		private Result ReloadPrimaryCallTabDetail()
		{
			Result oResult = Result.Success;

			ICustomerCall oCustCall = (ICustomerCall) CompList.GetByID( "CustomerCall" );

			if ( oCustCall != null )
			{
				string ControlName = GetControlName("ebCallTakenByName");
				string value;

				if (ControlName != null && ControlName.Length > 0)
				{
					value = " ";

					if(oCustCall.TakenBy != null && oCustCall.TakenBy.EmployeeID != "1" && oCustCall.TakenBy.EmployeeID != "")
					{
						value = oCustCall.TakenBy.Contact.Identity.FirstName + " " + oCustCall.TakenBy.Contact.Identity.LastName;
					}
					oResult = SetControlValue(ControlName, value);
				}
			
				ControlName = GetControlName("ebCallDuration");

				if (ControlName != null && ControlName.Length > 0)
				{
					TimeSpan time = new TimeSpan(0,0,0,oCustCall.CallDuration);
					oResult = SetControlValue(ControlName, time.ToString());
				}

				if ( oResult.IsSuccess )
				{
					if ( oCustCall.Contact != null )
					{
						int contactKey = oCustCall.Contact.ContactKey;
						oResult = LoadContact( oCustCall.Contact );
						// GetAddress and GetOwnerStatus run whenever the contact exists, even if
						// LoadContact failed.
						IAddress oAddress = GetAddress();
						GetOwnerStatus( contactKey, oAddress.AddressKey );
					}
				}
				if ( oResult.IsSuccess )
				{
					// When state has no request number, the search uses 1.
					int nServiceRequestNumber = 1;
					if(GetStateValue("ServiceRequestNumber") != null)
						nServiceRequestNumber = Converter.CastToInt(GetStateValue("ServiceRequestNumber"));

					DataSetPager oDataSetPager = null;
					oResult = SearchOtherCustomerCall(nServiceRequestNumber, out oDataSetPager);
					if (oResult.IsSuccess && oDataSetPager != null)
					{
						oResult = LoadDataTableToGrid(oDataSetPager.Tables[0], m_OtherCalls_Grid_ID);
					}
				}

			}
			else
			{
				oResult = HandleSessionExpiration();
			}

			return oResult;
		}

		/// <summary>
		/// Returns up to 200 non-primary calls for the given request, with ten caller and contact
		/// fields for the grid. The schema starts from Contact, and TakenBy, Identity and
		/// ServiceRequest are added to it. dsp stays null if any schema or init step fails.
		/// </summary>
		private Result SearchOtherCustomerCall(int nServiceRequestNumber, out DataSetPager dsp)
		{
			Result oResult = Result.Success;
			dsp = null;
			string CHANEL_NAME = "CRM";
			string CUSTOMER_CALL_SCHEMA_NAME = "CustomerCall";
			DBOperativeCollection dboSelects = new DBOperativeCollection();
			dboSelects.Add(new IDOperativeByCommonID(CHANEL_NAME,CUSTOMER_CALL_SCHEMA_NAME+".CustomerCallKey"));
			dboSelects.Add(new IDOperativeByCommonID(CHANEL_NAME,	CUSTOMER_CALL_SCHEMA_NAME+".TakenBy.EmployeeID"));
			dboSelects.Add(new IDOperativeByCommonID(CHANEL_NAME,CUSTOMER_CALL_SCHEMA_NAME+".CallDateTime"));
			dboSelects.Add(new IDOperativeByCommonID(CHANEL_NAME,CUSTOMER_CALL_SCHEMA_NAME+".Contact.Identity.FirstName"));
			dboSelects.Add(new IDOperativeByCommonID(CHANEL_NAME,CUSTOMER_CALL_SCHEMA_NAME+".Contact.Identity.LastName"));
			dboSelects.Add(new IDOperativeByCommonID(CHANEL_NAME,CUSTOMER_CALL_SCHEMA_NAME+".Contact.AddressLine1"));
			dboSelects.Add(new IDOperativeByCommonID(CHANEL_NAME,CUSTOMER_CALL_SCHEMA_NAME+".Contact.AddressLine2"));
			dboSelects.Add(new IDOperativeByCommonID(CHANEL_NAME,CUSTOMER_CALL_SCHEMA_NAME+".Contact.City"));
			dboSelects.Add(new IDOperativeByCommonID(CHANEL_NAME,CUSTOMER_CALL_SCHEMA_NAME+".Contact.State"));
			dboSelects.Add(new IDOperativeByCommonID(CHANEL_NAME,CUSTOMER_CALL_SCHEMA_NAME+".Contact.PostalCode"));

			DBOperativeCollection dboCriteria = new DBOperativeCollection();
			dboCriteria.Add(new IDOperativeByCommonID(CHANEL_NAME,CUSTOMER_CALL_SCHEMA_NAME+".ServiceRequest.ServiceRequestNumber",ComparisonOperator.EqualsTo,nServiceRequestNumber ));
			dboCriteria.Add(new IDOperativeByCommonID(CHANEL_NAME,CUSTOMER_CALL_SCHEMA_NAME+".IsPrimaryCaller",ComparisonOperator.EqualsTo,BusinessObjectUtils.FormatBooleanToString(false) ));

			DataSource oDataSource = new DataSource();
			if ( oDataSource != null )
			{
				SchemaLoader oSchemaLoader = ServerApplication.GetSchemaLoader( CurrentUser.GetProvider() );
				CDBSchema oSchema = null;
				oResult = oSchemaLoader.GenerateSchemaByCommonID( CHANEL_NAME,	CUSTOMER_CALL_SCHEMA_NAME+".Contact", out oSchema );
				if ( oResult.IsSuccess )
					oResult = oSchemaLoader.AddToSchemaByCommonID( CHANEL_NAME,	CUSTOMER_CALL_SCHEMA_NAME+".TakenBy", ref oSchema );
				if ( oResult.IsSuccess )
					oResult = oSchemaLoader.AddToSchemaByCommonID( CHANEL_NAME,	CUSTOMER_CALL_SCHEMA_NAME+".Contact.Identity", ref oSchema );
				if ( oResult.IsSuccess )
					oResult = oSchemaLoader.AddToSchemaByCommonID( CHANEL_NAME,	CUSTOMER_CALL_SCHEMA_NAME+".ServiceRequest", ref oSchema );
				if ( oResult.IsSuccess )
					oResult = oDataSource.Init( oSchema, CurrentUser.GetProvider() );
				if ( oResult.IsSuccess )
				{
					oDataSource.MaxRecords = 200;
					oResult = oDataSource.Select_AsSingleTable( dboSelects, dboCriteria, null, out dsp );
				}
			}
			return oResult;
		}

		#region Auto Resolve Request

		/// <summary>
		/// When the request type has no standard resolution code, the method records the resolution
		/// popup as the current page and opens it at 350 by 236. Otherwise it marks the request
		/// resolved now with the standard code and continues the save.
		/// </summary>
		public Result AutoResolveRequest()
		{
			Result oResult = Result.Success;
			IServiceRequest oServiceRequest = (IServiceRequest) CompList.GetByID( "ServiceRequest" );
			if ( oServiceRequest != null )
			{
				if ( oServiceRequest.RequestType.StandardResolutionCode == null || oServiceRequest.RequestType.StandardResolutionCode.Code.Trim() == "")
				{
					SaveStateValue( STATE_VARIABLE_CURRENT_DISPLAY_PAGE, PAGE_NAME_RESOLUTIONPOPUP );
					oResult = OpenModalWindow( PagePath + "/" + PAGE_NAME_RESOLUTIONPOPUP, 350, 236, "Resolution Code");
				}
				else
				{
					oServiceRequest.ResolvedDateTime = ServerApplication.GetDateNow();
					oServiceRequest.IsResolved = true;
					oServiceRequest.Resolution.Code = oServiceRequest.RequestType.StandardResolutionCode.Code;
					oResult = ContinueSaveAfterDuplicateRequests();
				}
			}
			else
			{
				oResult = HandleSessionExpiration();
			}
			return oResult;
		}

		/// <summary>
		/// Closing the modal names the next step. Yes leads to AutoResolveRequest, and OnConfirmNo
		/// leads to ContinueSaveAfterDuplicateRequests.
		/// </summary>
		public Result OnConfirmYes()
		{
			Result oRes = Result.Success;

			oRes = CloseModalView( "AutoResolveRequest" );	
			
			return oRes;
		}

		public Result OnConfirmNo()
		{
			Result oRes = Result.Success;			

			oRes = CloseModalView( "ContinueSaveAfterDuplicateRequests" );

			return oRes;
		}

		/// <summary>
		/// The request is taken from args[0] or from the shared component. A request number of 1 or
		/// less marks a new request, which goes through the duplicate check first. The save runs
		/// only when the severity is exactly Success, so any other severity stops it.
		/// </summary>
		public Result ProcessCheckDuplicateRequestsAutoResolveSave( params object[] args )
		{
			Result oResult = Result.Success;

			IServiceRequest oServiceRequest = null;

			if ( args.Length == 0)
			{
				oServiceRequest = (IServiceRequest) CompList.GetByID( "ServiceRequest" );
			}
			else
			{
				oServiceRequest = args[0] as IServiceRequest;
			}

			if ( oServiceRequest != null )
			{
				if (oServiceRequest.ServiceRequestNumber <= 1)//new SR
				{
					Log("before  CheckDuplicateRequests");
					oResult = CheckDuplicateRequestsCallCentre();
					Log("after  CheckDuplicateRequests");
				}

				if ( oResult.Severity == ResultSeverity.Success )
				{
					oResult = ProcessAutoResolveRequestSave( oServiceRequest );
				}
			}
			else
			{
				oResult = HandleSessionExpiration();
			}
			return oResult;
		}

		#endregion



	}
}
