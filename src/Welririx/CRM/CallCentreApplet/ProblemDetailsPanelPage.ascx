<%@ Control Language="C#" Inherits="Welririx.CRM.CallCentre.ProblemDetailsPanelPage" %>
<wx:GroupBox id="gbSRDetails" runat="server">
  <wx:EditBox id="SearchEdit_ebServiceRequestNumber" runat="server" />
  <wx:EditBox id="SearchEdit_ebRequestType" runat="server" Enabled="false" />
  <wx:EditBox id="ebRequestTypeDescription" runat="server" />
  <wx:Button id="btnIntakeInfo" runat="server" Text="Intake Info" Enabled="false" />
  <wx:EditBox id="SearchEdit_ebPriority" runat="server" />
  <wx:EditBox id="ebResponsibility" runat="server" />
  <wx:EditBox id="ebDueDateTime" runat="server" />
  <wx:EditBox id="ebCallDate" runat="server" />
  <wx:DropDownBox id="DDImpact" runat="server" />
  <wx:DropDownBox id="DDSeverity" runat="server" />
  <wx:EditBox id="SearchEdit_ebTakenByFirstName" runat="server" />
  <wx:EditBox id="ebTakenByLastName" runat="server" />
  <wx:EditBox id="ebInspectedByLastName" runat="server" />
  <wx:EditBox id="ebAccountNumber" runat="server" Bind="ServiceRequest.Account.AccountNumber" />
  <wx:CheckBox id="cbNotifyCustomer" runat="server" Text="Notify customer" />
</wx:GroupBox>
