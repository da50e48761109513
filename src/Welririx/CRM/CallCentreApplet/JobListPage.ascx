<%@ Control Language="C#" Inherits="Welririx.CRM.CallCentre.JobListPage" %>
<wx:Label id="Label1" runat="server" Text="Jobs around the address" />
<wx:Grid id="gdSRSearch" runat="server" KeyColumn="SERVNO">
  <wx:GridColumn id="gcJobNumber" runat="server" Bind="JOBNUMBER" Title="Job" />
  <wx:GridColumn id="gridColumn1" runat="server" Bind="SERVNO" Title="Request" />
  <wx:GridColumn id="gcWorkOrderKey" runat="server" Bind="HISTKEY" Title="Work Order" />
  <wx:GridColumn id="gcRequestTypeDesc" runat="server" Bind="RequestDescription" Title="Description" />
  <wx:GridColumn id="gcRequestTypeCategory" runat="server" Bind="Category" Title="Category" />
  <wx:GridColumn id="gcPriority" runat="server" Bind="Priority" Title="Priority" />
  <wx:GridColumn id="gcInitialDate" runat="server" Bind="InitiatedDateTime" Title="Initiated" />
  <wx:GridColumn id="gcPropertyAddress" runat="server" Bind="Address" Title="Address" />
  <wx:GridColumn id="addrkey" runat="server" Bind="AddressKey" Title="Address Key" />
  <wx:GridColumn id="gcAddressGPSX" runat="server" Bind="GPSX" Title="X" />
  <wx:GridColumn id="gcAddressGPSY" runat="server" Bind="GPSY" Title="Y" />
  <wx:GridColumn id="gcResolution" runat="server" Bind="STATUS" Title="Status" />
</wx:Grid>
