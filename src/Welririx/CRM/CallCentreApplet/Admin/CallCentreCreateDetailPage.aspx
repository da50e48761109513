<%@ Page Language="C#" Inherits="Welririx.Admin.Admin.CallCentreCreateDetailPage" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server">
      <wx:Button id="btnOK" runat="server" Text="OK" />
    </wx:NavigationBar>
    <wx:GroupBox id="DetailGroupBox" runat="server" GroupingText="Detail page">
      <wx:EditBox id="ebDescription" runat="server" Bind="DetailPage.ClassDescription" />
      <wx:EditBox id="ClassName" runat="server" Bind="DetailPage.ClassName" />
      <wx:EditBox id="eventNameEditBox" runat="server" Bind="DetailPage.EventHandler.HandlerDisplayName" />
      <wx:EditBox id="ebEffectiveDate" runat="server" />
      <wx:EditBox id="ebExpireDate" runat="server" />
      <wx:EditBox id="ebTabPaneID" runat="server" />
      <wx:CheckBox id="cbDisplayOnLoad" runat="server" Text="Display on load" />
    </wx:GroupBox>
    <wx:Grid id="gdProblemTypes" runat="server" KeyColumn="ServiceRequestTypeKey">
      <wx:GridColumn id="ServiceRequestTypeKey" runat="server" Bind="ServiceRequestTypeKey" />
      <wx:GridColumn id="ServiceRequestTypeCode" runat="server" Bind="ServiceRequestTypeCode" />
    </wx:Grid>
  </form>
</body>
</html>
