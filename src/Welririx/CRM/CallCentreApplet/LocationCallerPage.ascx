<%@ Control Language="C#" Inherits="Welririx.CRM.CallCentre.LocationCallerPage" %>
<wx:UserControlContainer id="uccLocation" runat="server" />
<wx:Button id="btnFromAddress" runat="server" Text="Contact from Address" />
<wx:Button id="btnFromContact" runat="server" Text="Address from Contact" />
<wx:CheckBox id="cbPopulateFromAddress" runat="server" Text="Populate from address" />
<wx:GroupBox id="gbCustomer" runat="server">
  <wx:TabPane id="tpContacts" runat="server"><wx:TabPage id="tpPrimaryCaller" runat="server"
    Title="Primary Caller" Moniker="Welririx.CRM.CallCentre.CallCentreApplet"></wx:TabPage><wx:TabPage id="tpOtherCallers" runat="server"
    Title="Other Callers" Moniker="Welririx.CRM.CallCentre.CallCentreApplet"></wx:TabPage></wx:TabPane>
  <wx:CheckBox id="cbContactRequested" runat="server" Text="Contact requested" />
</wx:GroupBox>
<wx:GroupBox id="gbCustomerComments" runat="server">
  <wx:TabPane id="tpComments1" runat="server"><wx:TabPage id="tabCustomerComments" runat="server"
    Title="Customer Comments" Moniker="Welririx.CRM.CallCentre.CallCentreApplet"></wx:TabPage><wx:TabPage id="tabServiceRequestComments" runat="server"
    Title="Service Request Comments" Moniker="Welririx.CRM.CallCentre.CallCentreApplet"></wx:TabPage></wx:TabPane>
</wx:GroupBox>
