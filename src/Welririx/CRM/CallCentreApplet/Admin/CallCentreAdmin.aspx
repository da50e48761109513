<%@ Page Language="C#" Inherits="Welririx.CRM.CallCentre.CallCentreAdmin" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="NBCallCentreAdmin" runat="server">
      <wx:Button id="btnSave" runat="server" Text="Save" />
    </wx:NavigationBar>
    <wx:TabPane id="tbAdmin" runat="server" SelectedTab="Map">
      <wx:TabPage id="Map" runat="server" Title="Map" OnSelectRule="SelectMap" SwapRule="SwapMap" />
      <wx:TabPage id="ScriptTree" runat="server" Title="Script Tree" OnSelectRule="SelectScriptTree" SwapRule="SwapScriptTree" />
      <wx:TabPage id="UI" runat="server" Title="UI" OnSelectRule="SelectUI" SwapRule="SwapUI" />
      <wx:TabPage id="Search" runat="server" Title="Search" OnSelectRule="SelectSearch" SwapRule="SwapSearch" />
    </wx:TabPane>
  </form>
</body>
</html>
