<%@ Control Language="C#" Inherits="Welririx.CRM.CallCentre.WaterOffPage" %>
<wx:GroupBox id="GroupBox1" runat="server">
  <wx:Grid id="gdWaterOffSearch" runat="server">
    <wx:GridColumn id="gcWorkOrderKey" runat="server" Bind="HISTKEY" Title="Work Order" />
  </wx:Grid>
</wx:GroupBox>
