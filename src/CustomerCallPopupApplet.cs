/*
 * Runs a modal popup that creates or edits one customer call against a service request.
 * SetDefaultValues puts a single CustomerCall component into CompList under m_CUSTCALL, and every
 * later method fetches it from there; a missing component is handled as an expired session.
 * InitView stores the service request number, call key and start time in view state and opens the
 * popup. InitialLoad then sets up the taken-by and duration fields. SaveCustomerCall revalidates
 * the contact child applet, resolves the contact from that child's primary key and adds or updates
 * the call. When contact validation fails it sets ProcessFlag, and CheckContinue reruns the save
 * while that flag is true.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core.Business;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
using Welririx.CRM;
using Welririx.CRM.CallCentre;
using Welririx.Resources;

namespace Welririx.CRM.CallCentre
{
  /// <summary>
  /// Child applet behind CustomerCallPopup.aspx; it keeps its working data in CompList and in named
  /// state values cleared by CleanUpStateSettings.
  /// </summary>
  public class CustomerCallPopupApplet : ChildVisualApplet
  {
    /// <summary>
    /// CompList ID of the single CustomerCall component that every method looks up.
    /// </summary>
    const string m_CUSTCALL = "CustomerCall";
    /// <summary>
    /// State key for the time InitView opened the popup; SaveCustomerCall measures a new call's
    /// duration from it.
    /// </summary>
    const string m_CALL_START_TIME = "CallStart";
    
    protected override string PageUrl { get { return PagePath + "/CustomerCallPopup.aspx"; } }

    protected override Result SetDefaultValues()
    {
      Result result = Result.Success;

      result = base.SetDefaultValues();

      if (result.IsSuccess)
      {
        // CompList is emptied first so it holds only the fresh CustomerCall added next, and no
        // component left over from an earlier popup.
        result = this.CompList.Clear();
      }

      if (result.IsSuccess)
      {
        this.CompList.Add(NewComponent("Welririx.CRM.CustomerCall", this.CurrentUser), m_CUSTCALL);
      }

      return result;
    }

    protected override void CleanUpStateSettings()
    {
      base.CleanUpStateSettings();
      // Removes every state value this applet writes, so a later popup does not reuse an old call
      // key, start time or retry flag.
      this.ClearStateValue("ProcessFlag");
      this.ClearStateValue(m_CALL_START_TIME);
      this.ClearStateValue("ServiceRequestNumber");
      this.ClearStateValue("CustomerCallKey");
    }

    /// <summary>
    /// Initial the View and Load data.
    /// </summary>
    /// <returns></returns>
    public override Result InitView(object oInputObject)
    {
      Result result = Result.Success;

      // Stored before any branching, so new and existing calls both have a start time in state.
      this.SaveStateValue(m_CALL_START_TIME, ServerApplication.GetDateNow());

      // The input must be an ArrayList holding the service request number at index 0 and the
      // customer call key at index 1; both go through ToString before conversion.
      ArrayList oList = (ArrayList)oInputObject;
      int nServiceRequest = Converter.CastToInt(oList[0].ToString());
      int nCustomerCallKey = Converter.CastToInt(oList[1].ToString());

      SaveStateValue("ServiceRequestNumber", nServiceRequest);
      SaveStateValue("CustomerCallKey", nCustomerCallKey);

      ICustomerCall oCall = (ICustomerCall)CompList.GetByID(m_CUSTCALL);

      if (oCall != null)
      {
        // A call key of 0 means a new call: it is stamped with the current employee and time
        // instead of being loaded.
        if (nCustomerCallKey == 0)
        {
          oCall.IsInitialCaller = false;
          oCall.TakenBy.EmployeeID = CurrentUser.Employee.EmployeeID;
          oCall.CallDateTime = ServerApplication.GetDateNow();

          result = OpenModalWindow(this.PagePath + "/CustomerCallPopup.aspx", 800, 636, "Assign New Customer Call");

        }
        else
        {
          // An existing call is loaded by its key, and the popup opens only if that load succeeds.
          oCall.CustomerCallKey = nCustomerCallKey;
          oCall.ServiceRequest.ServiceRequestNumber = nServiceRequest;
          result = oCall.Load();
          if (result.IsSuccess)
          {
            result = OpenModalWindow(this.PagePath + "/CustomerCallPopup.aspx", 800, 636, "Edit Customer Call");
          }
        }
      }
      //Handle session expired
      else
        result = HandleSessionExpiration();

      return result;
    }

    protected override Result InitialLoad()
    {
      Result result = Result.Success;
      // Reads the key InitView stored to choose between new-call and existing-call field setup.
      int nCustomerCallKey = Converter.CastToInt(this.GetStateValue("CustomerCallKey"));
      EditBox ebCallTakenBy = (EditBox)this.FindControl("ebCallTakenBy");
      EditBox ebCallDuration = (EditBox)this.FindControl("ebCallDuration");
      
      if (nCustomerCallKey == 0)
      {
        ebCallTakenBy.Enabled = true;
        // A new call has no recorded duration yet, so the duration box is hidden; it is worked out
        // when the call is saved.
        ebCallDuration.Visible = false;      
      }
      else
      {
        // Existing Call

        ebCallTakenBy.Enabled = false;
        ebCallDuration.Enabled = false;
        ICustomerCall oCall = (ICustomerCall)this.CompList.GetByID(m_CUSTCALL);
        if (oCall != null)
        {
          // CallDuration is in seconds; for example 125 becomes a TimeSpan that shows as 00:02:05.
          TimeSpan t = new TimeSpan(0, 0, 0, oCall.CallDuration);
          ebCallDuration.Text = t.ToString(); 
        }
      }

      result = base.InitialLoad();
      return result;
    }

    public Result SaveCustomerCall()
    {
      Result result = Result.Success;          

      if (this.ValidatePageControls())
      {
        bool bValidatePassed = true;

        // Revalidate Contact Control
        SaveStateValue("ProcessFlag", false);
        // ProcessFlag is cleared before the contact child is revalidated; it is set again only if
        // that validation fails.
        VisualDelegate oChildDelegateContactControl = FindChild("Welririx.Resources.ContactControlApplet");
        if (oChildDelegateContactControl != null)
        {
          result = CallChildApplet(
            oChildDelegateContactControl,
            "OnValidate",
            new object[] { "Welririx.CRM.CustomerCallPopupApplet" }
            );
        }

        // Validation Failed 
        if (result.Severity != ResultSeverity.Success)
        {
          // A failed contact check sets ProcessFlag so CheckContinue calls this method again, and
          // nothing is saved on this pass.
          SaveStateValue("ProcessFlag", true);
          bValidatePassed = false;
        }        

          if (bValidatePassed)
          {
            bool bNew = false;

            int nServiceRequest = Converter.CastToInt(this.GetStateValue("ServiceRequestNumber"));
            int nCustomerCallKey = 0;

            // Without a stored key the call is treated as new, with key 0.
            if (this.GetStateValue("CustomerCallKey") != null)
              nCustomerCallKey = Converter.CastToInt(this.GetStateValue("CustomerCallKey"));

            ICustomerCall oCall = (ICustomerCall)CompList.GetByID(m_CUSTCALL);
            if (oCall != null)
            {
              // Save the duration of the time
              if (nCustomerCallKey == 0)
              {
                DateTime dStartTime = (DateTime)this.GetStateValue(m_CALL_START_TIME);
                // Whole seconds since the start time; for example, a start at 10:00:00 and a save
                // at 10:02:05 give 125 ticks-derived seconds.
                long lTimeSpan = (ServerApplication.GetDateNow().Ticks - dStartTime.Ticks) / TimeSpan.TicksPerSecond;
                oCall.CallDuration = Converter.CastToInt(lTimeSpan);

                IServiceRequest oServiceRequest = 
                  (IServiceRequest)NewComponent("Welririx.CRM.ServiceRequest", CurrentUser);
                oServiceRequest.ServiceRequestNumber = nServiceRequest;
                result = oServiceRequest.LoadByKey();

                // The service request is attached only when it loads and data is found; the call
                // is marked new either way.
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                  oCall.ServiceRequest = oServiceRequest;
                }
                bNew = true;
              }

              // Key 1 is the default contact when the contact child supplies nothing.
              int nContactKey = 1;

              if (result.IsSuccess)
              {
                result = GetContactKey(out nContactKey, true);
              }
              
              IContact oContact = (IContact)NewComponent("Welririx.Resources.Contact", CurrentUser);
              oContact.ContactKey = nContactKey;
              if (result.IsSuccess)
              {
                result = oContact.LoadByKey();
              }

              // The call is saved only when the chosen contact key is above 1, or the call's
              // current contact key is 1 or less; otherwise no save happens and the popup stays
              // open.
              if (result.IsSuccess && (nContactKey > 1 || oCall.Contact.ContactKey <= 1))
              {
                // Not Found            
                if (result.IsNoDataFound && nContactKey != -99)
                {
                  // A contact key with no matching record shows a message and stops the save; key
                  // -99 is exempt from this check.
                  result = OpenMessageBox(LoadLocalString("ContactNotFound"), CmdShowMessageBox.MessageBoxType.OK);
                }
                else //Contact Found
                {
                  if (oContact.ContactKey == -99)
                  {
                    // Key -99 is replaced by 1 before the contact is assigned to the call.
                    oContact.ContactKey = 1;
                  }

                  oCall.Contact = oContact;
                  if (bNew)
                  {
                    // bNew is set only on the key-0 path, so new calls are added and loaded ones
                    // updated.
                    result = oCall.Add();
                  }
                  else
                  {
                    result = oCall.Update();
                  }

                  if (result.IsSuccess)
                  {
                    // The saved call is passed back as the modal result.
                    result = this.CloseModalView(oCall);
                  }
                }
              }            
            }
            //Handle session expired
            else
              result = HandleSessionExpiration();
          }
      }

      return result;
    }

    //Handle Session expire
    protected Result HandleSessionExpiration()
    {
      Result result = Result.Success;
      result = this.OpenMessageBox("Your session has expired.");
      if (result.IsSuccess)
        result = this.CloseView();
      return result;
    }

    /// <summary>
    /// Get the Contact key.  
    /// If Contact Key exists, do nothing.
    /// If Contact Key = 0
    ///   Default to Contact Key = 1
    /// For a new or default contact the contact details are appended to the comments.
    /// </summary>
    /// <param name="nContactKey"></param>
    /// <param name="appendComments"></param>
    /// <returns></returns>
    private Result GetContactKey(out int nContactKey, bool appendComments)
    {
      Result result = Result.Success;
      // The out value starts at 1, so the caller gets the default contact when the child applet
      // has no primary key.
      nContactKey = 1;

      object oContact = this.GetChildDelegatePrimaryKey("Welririx.Resources.ContactControlApplet");

      if (oContact != null)
      {
        //if contact key exist
        if (oContact is int)
        {
          // Get the Contact Information
          IContact oTxContact = (IContact)this.NewComponent("Welririx.Resources.Contact");
          // The child's primary key can be a bare int key; it is loaded into a Contact component
          // so the rest of the method can treat it as an IContact.
          oTxContact.ContactKey = (int)oContact;
          oTxContact.Load();

          oContact = oTxContact;
        }

        // port the oContact back to a IContact interface is possible
        IContact oCurrentContact = (IContact)oContact;

        nContactKey = oCurrentContact.ContactKey;

        if (nContactKey == 0)
        {
          // A key of 0 is treated the same as the default key 1.
          nContactKey = 1;
        }

        if (nContactKey == 1 ||
          nContactKey == -99)
        {
          // Only the default key 1 or key -99 has its details copied into the call comments, when
          // appendComments is set.
          if (appendComments)
          {
            result = this.AppendContactInfoToComments(oCurrentContact);
          }
        }
      }

      return result;
    }

    private Result AppendContactInfoToComments(IContact oContact)
    {
      Result result = Result.Success;
      // Get Customer Call
      ICustomerCall oCall = (ICustomerCall)CompList.GetByID(m_CUSTCALL);

      if (oCall != null)
      {
        // Every field is HTML-encoded because the comment text is built as HTML with P and br
        // tags.
        string lastName = HttpUtility.HtmlEncode(oContact.Identity.LastName);
        string firstName = HttpUtility.HtmlEncode(oContact.Identity.FirstName);
        string middleName = HttpUtility.HtmlEncode(oContact.Identity.MiddleName);
        string title = HttpUtility.HtmlEncode(oContact.Identity.Title);
        string addressLine1 = HttpUtility.HtmlEncode(oContact.AddressLine1);
        string addressLine2 = HttpUtility.HtmlEncode(oContact.AddressLine2);
        string sCity = HttpUtility.HtmlEncode(oContact.City);
        string sState = HttpUtility.HtmlEncode(oContact.State);
        string postalCode = HttpUtility.HtmlEncode(oContact.PostalCode);
        string country = HttpUtility.HtmlEncode(oContact.Country);
        string dayPhone = HttpUtility.HtmlEncode(oContact.DayPhone);
        string eveningPhone = HttpUtility.HtmlEncode(oContact.EveningPhone);
        string fax = HttpUtility.HtmlEncode(oContact.FaxNumber);
        string pager = HttpUtility.HtmlEncode(oContact.PagerNumber);
        string pin = HttpUtility.HtmlEncode(oContact.PagerPIN);
        string mobileNumber = HttpUtility.HtmlEncode(oContact.MobileNumber);
        string emailAddress = HttpUtility.HtmlEncode(oContact.EMailAddress);

        // Append to Comments 
        string sContactInfo = "";
        string sComments = oCall.Comments;

        if (title.Length > 0 || firstName.Length > 0 || middleName.Length > 0 || lastName.Length > 0)
        {
          // The name paragraph is opened only when at least one name part is present; for example
          // "Mr", "Ann" and "Lee" give <P>Mr Ann Lee</P>.
          sContactInfo = "<P>" + sContactInfo;
        }

        if (title.Length > 0) sContactInfo += title + " ";
        if (firstName.Length > 0) sContactInfo += firstName;
        if (middleName.Length > 0) sContactInfo = sContactInfo + " " + middleName;
        if (lastName.Length > 0) sContactInfo = sContactInfo + " " + lastName;

        if (title.Length > 0 || firstName.Length > 0 || middleName.Length > 0 || lastName.Length > 0)
        {
          sContactInfo += "</P> ";
        }

        if (addressLine1.Length > 0 || addressLine2.Length > 0 || sCity.Length > 0 || sState.Length > 0 || postalCode.Length > 0 || country.Length > 0)
        {
          sContactInfo += "<P>";
        }

        if (addressLine1.Length > 0) sContactInfo += addressLine1;
        if (addressLine2.Length > 0) sContactInfo = sContactInfo + " " + addressLine2;
        // A line break follows the street lines only when at least one of them is present.
        if (addressLine1.Length > 0 || addressLine2.Length > 0) sContactInfo += "<br>";
        if (sCity.Length > 0) sContactInfo += sCity;
        if (sState.Length > 0) sContactInfo = sContactInfo + " " + sState;
        if (postalCode.Length > 0) sContactInfo = sContactInfo + " " + postalCode;
        if (country.Length > 0) sContactInfo = sContactInfo + " " + country;

        if (addressLine1.Length > 0 || addressLine2.Length > 0 || sCity.Length > 0 || sState.Length > 0 || postalCode.Length > 0 || country.Length > 0)
        {
          sContactInfo += "</P> ";
        }

        if (dayPhone.Length > 0) sContactInfo = sContactInfo + "Day Phone: " + dayPhone + "<br>";
        if (eveningPhone.Length > 0) sContactInfo = sContactInfo + "Evening Phone: " + eveningPhone + "<br>";
        if (fax.Length > 0) sContactInfo = sContactInfo + "Fax: " + fax + "<br>";
        if (pager.Length > 0)
        {
          sContactInfo = sContactInfo + "Pager: " + pager;
          if (pin.Length > 0)
            sContactInfo = sContactInfo + " - " + pin;
          sContactInfo += "<br>";
        }
        if (mobileNumber.Length > 0) sContactInfo = sContactInfo + "Mobile: " + mobileNumber + "<br>";
        if (emailAddress.Length > 0) sContactInfo = sContactInfo + "Email Address: " + emailAddress + "<br>";

        // The block is added only when the comments do not already contain "Contact Information:"
        // and the built text is not empty, so running the save again does not add it twice.
        int nPos = sComments.IndexOf("Contact Information:");

        if ((nPos == -1) && (sContactInfo.Length > 0))
        {
          if (sComments.Length > 0)
            sComments = sComments + "<P></P><P>Contact Information:</P> " + sContactInfo;
          else
            sComments = "<P>Contact Information:</P> " + sContactInfo;

          oCall.Comments = sComments;
        }
      }
      //Handle session expired
      else
        result = HandleSessionExpiration();

      return result;
    }

    protected object GetChildDelegatePrimaryKey(string strChildDelegateMoniker)
    {
      object oReturnValue = null;

      try
      {
        // Find Child Applet
        VisualDelegate oChildDelegate = this.FindChild(strChildDelegateMoniker);

        if (oChildDelegate != null)
        {
          // Look for PrimaryKey property in the Child Applet
          object objValue = GetDelegateProperty(oChildDelegate, "PrimaryKey");

          if (objValue != null)
          {
            // Returns whatever the child exposes as PrimaryKey, which can be an int or an object;
            // null means no child or no key.
            oReturnValue = objValue;
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure while reading the child is shown in an error box, and the method returns
        // null.
        OpenErrorBox(ex);
      }

      return oReturnValue;
    }

    // <summary>
    // Check Child Controls are valid
    // </summary>
    private Result ValidateChildControl(string sChildMoniker)
    {
      Result result = Result.Success;

      VisualDelegate oChildDelegate = this.FindChild(sChildMoniker);

      if (oChildDelegate != null)
      {
        // Runs the child's OnValidate with two true arguments; a missing child counts as success.
        return CallChildApplet(oChildDelegate, "OnValidate", new object[] { true, true });
      }

      return result;
    }

    // <summary>
		// Find the control name by it's prefix. Something like this <themoniker>$ContactControlApplet
		// </summary>
		// <param name="sName">Control Name</param>
		private string GetControlName(string sName)
		{
			string controlName = "";

			IDictionaryEnumerator en = VContext.ControlValues.GetEnumerator();

			if(en != null)
			{
				while(en.MoveNext())
				{
					// Returns the first ControlValues key that ends with sName, or an empty string
					// when there is none.
					if(en.Key.ToString().EndsWith(sName))
					{
						controlName = en.Key.ToString();
						break;
					}
				}
			}

			return controlName;
		}

    /// <summary>
    /// Check If Continue
    /// </summary>
    /// <returns></returns>
    protected override Result CheckContinue()
    {
      Result result = Result.Success;

      object objFlag = this.GetStateValue("ProcessFlag");

      // ProcessFlag is true only after a failed contact check in SaveCustomerCall, so the save is
      // retried only in that case.
      if (objFlag != null && (bool)objFlag == true)
      {
        result = this.SaveCustomerCall();
      }

      return result;
    }
  }
}
