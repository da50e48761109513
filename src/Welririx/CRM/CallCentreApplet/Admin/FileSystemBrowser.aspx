<%@ Page Language="C#" Inherits="Welririx.CRM.CallCentre.FileSystemBrowser" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:Tree id="tree" runat="server" />
  </form>
</body>
</html>
