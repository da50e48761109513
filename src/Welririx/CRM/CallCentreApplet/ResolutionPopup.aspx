<%@ Page Language="C#" Inherits="Welririx.CRM.CallCentre.ResolutionPopup" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server">
      <wx:Button id="btnOk" runat="server" Text="OK" />
    </wx:NavigationBar>
    <wx:GroupBox id="GroupBox1" runat="server">
      <wx:EditBox id="EditBox1" runat="server" Required="true" Bind="ServiceRequest.Resolution.Code" />
    </wx:GroupBox>
  </form>
</body>
</html>
