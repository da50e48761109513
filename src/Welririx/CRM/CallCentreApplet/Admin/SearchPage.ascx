<%@ Control Language="C#" Inherits="Welririx.CRM.CallCentre.SearchPage" %>
<wx:EditBox id="ebRadius" runat="server" />
<wx:EditBox id="ebJobAge" runat="server" />
<wx:GroupBox id="gbHistory" runat="server" GroupingText="History">
  <wx:EditBox id="EBHistoryFormula" runat="server" />
</wx:GroupBox>
<wx:GroupBox id="gbCaseManagement" runat="server" GroupingText="Case management">
  <wx:EditBox id="EBCaseManagementRadius" runat="server" />
  <wx:EditBox id="EBCaseManagementFormula" runat="server" />
</wx:GroupBox>
<wx:GroupBox id="gbWaterOff" runat="server" GroupingText="Water off">
  <wx:EditBox id="EBWaterOffRadius" runat="server" />
  <wx:EditBox id="EBWaterOffFormula" runat="server" />
</wx:GroupBox>
<wx:GroupBox id="gbExcludedRequestTypes" runat="server" GroupingText="Request types excluded from the jobs list">
  <wx:EditBox id="ebExcludedRequestType" runat="server" />
  <wx:Button id="btnAddExcludedRequestType" runat="server" Text="Add" />
  <wx:Grid id="gdExcludedRequestTypes" runat="server" KeyColumn="RequestTypeKey">
    <wx:GridColumn id="RequestTypeKey" runat="server" Bind="RequestTypeKey" />
    <wx:GridColumn id="RequestTypeCode" runat="server" Bind="RequestTypeCode" />
  </wx:Grid>
</wx:GroupBox>
