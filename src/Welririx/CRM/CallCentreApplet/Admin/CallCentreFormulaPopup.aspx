<%@ Page Language="C#" Inherits="Welririx.CRM.CallCentre.DefaultValueFormulaPopup" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="PageNavBar" runat="server">
      <wx:Button id="button1" runat="server" Text="Select" />
      <wx:Button id="button2" runat="server" Text="New" />
      <wx:Button id="button3" runat="server" Text="Delete" />
    </wx:NavigationBar>
    <wx:Grid id="CalcGrid" runat="server" KeyColumn="intName">
      <wx:GridColumn id="dispName" runat="server" Bind="dispName" Title="Formula" />
      <wx:GridColumn id="intName" runat="server" Bind="intName" />
    </wx:Grid>
  </form>
</body>
</html>
