<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:Grid id="AddressList" runat="server" KeyColumn="AddressKey" SendSelectedRow="true" />
    <wx:Button id="btnSelect" runat="server" Text="Select" />
  </form>
</body>
</html>
