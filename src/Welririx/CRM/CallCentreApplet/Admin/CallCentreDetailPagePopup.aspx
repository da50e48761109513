<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server">
      <wx:Button id="btnNext" runat="server" Text="Next" />
    </wx:NavigationBar>
    <wx:DropDownBox id="rbaDetail" runat="server">
      <wx:DropDownItem runat="server" Text="Create a new page" Value="1" />
      <wx:DropDownItem runat="server" Text="Edit the page" Value="2" />
      <wx:DropDownItem runat="server" Text="Select an existing page" Value="3" />
      <wx:DropDownItem runat="server" Text="Delete the page" Value="4" />
    </wx:DropDownBox>
  </form>
</body>
</html>
