<%@ Page Language="C#" Inherits="Welririx.CRM.CallCentre.ContactPopup" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server">
      <wx:Button id="btnSelect" runat="server" Text="Select" />
    </wx:NavigationBar>
    <wx:Grid id="ContactList" runat="server" KeyColumn="ContactKey" />
  </form>
</body>
</html>
