<%@ Control Language="C#" Inherits="Welririx.CRM.CallCentre.ProblemDetailsPanelPage" %>
<wx:GroupBox id="gbSRDetails" runat="server">
  <wx:EditBox id="SearchEdit_ebServiceRequestNumber" runat="server" Bind="ServiceRequest.ServiceRequestNumber" />
  <wx:EditBox id="SearchEdit_ebRequestType" runat="server" Enabled="false" Bind="ServiceRequest.RequestType.RequestType" />
  <wx:EditBox id="ebRequestTypeDescription" runat="server" Bind="ServiceRequest.RequestType.RequestDescription" />
  <wx:Button id="btnIntakeInfo" runat="server" Text="Intake Info" Enabled="false" />
  <wx:EditBox id="SearchEdit_ebPriority" runat="server" Bind="ServiceRequest.Priority.Code" />
  <wx:EditBox id="ebResponsibility" runat="server" Bind="ServiceRequest.Responsibility.Code" />
  <wx:EditBox id="ebDueDateTime" runat="server" Bind="ServiceRequest.ResolveDueDateTime" />
  <wx:EditBox id="ebCallDate" runat="server" Bind="ServiceRequest.InitiatedDateTime" />
  <wx:DropDownBox id="DDImpact" runat="server" />
  <wx:DropDownBox id="DDSeverity" runat="server" />
  <wx:EditBox id="SearchEdit_ebTakenByFirstName" runat="server" Bind="ServiceRequest.TakenBy.EmployeeID" />
  <wx:EditBox id="ebTakenByLastName" runat="server" Bind="ServiceRequest.TakenBy.LastName" />
  <wx:EditBox id="SearchEdit_ebInspectedBy" runat="server" Bind="ServiceRequest.Inspector.EmployeeID" />
  <wx:EditBox id="ebInspectedByLastName" runat="server" Bind="ServiceRequest.Inspector.LastName" />
  <wx:EditBox id="ebAccountNumber" runat="server" Bind="ServiceRequest.Account.AccountNumber" />
  <wx:CheckBox id="cbNotifyCustomer" runat="server" Text="Notify customer" />
</wx:GroupBox>
