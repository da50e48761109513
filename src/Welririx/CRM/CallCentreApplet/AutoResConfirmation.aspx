<%@ Page Language="C#" Inherits="Welririx.CRM.CallCentre.AutoResConfirmation" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server">
      <wx:Button id="button1" runat="server" Text="Yes" />
      <wx:Button id="button2" runat="server" Text="No" />
    </wx:NavigationBar>
    <wx:GroupBox id="GroupBox1" runat="server">
      <asp:Label id="Label1" runat="server" Text="This request type is resolved automatically. Resolve the request now?" />
    </wx:GroupBox>
  </form>
</body>
</html>
