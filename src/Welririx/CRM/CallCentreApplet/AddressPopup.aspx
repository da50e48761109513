<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server">
      <wx:Button id="btnSelect" runat="server" Text="Select" />
    </wx:NavigationBar>
    <wx:Grid id="AddressList" runat="server" KeyColumn="AddressKey" />
  </form>
</body>
</html>
