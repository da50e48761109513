<%@ Control Language="C#" Inherits="Welririx.CRM.CallCentre.CaseManagementPage" %>
<wx:GroupBox id="GroupBox1" runat="server">
  <wx:Grid id="gdCaseManagementSearch" runat="server" />
</wx:GroupBox>
