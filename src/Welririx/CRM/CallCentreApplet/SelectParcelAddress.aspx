<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:Grid id="gdParcelAddress" runat="server" />
  </form>
</body>
</html>
