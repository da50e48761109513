<%@ Page Language="C#" Inherits="Welririx.CRM.CallCentreApplet.NewIssue" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="navBar" runat="server">
      <wx:Button id="Button1" runat="server" Text="Cancel" />
    </wx:NavigationBar>
    <wx:TextTemplate id="bulletImage1" runat="server" />
    <wx:Label id="blankServiceRequestLabel" runat="server" Text="Blank service request" />
    <wx:TextTemplate id="bulletImage2" runat="server" />
    <wx:Label id="blankServiceRequestPreviousCallerLabel" runat="server" Text="Blank service request with the previous caller" />
    <wx:TextTemplate id="bulletImage3" runat="server" />
    <wx:Label id="blankServiceRequestPreviousCallerAndLocationLabel" runat="server" Text="Blank service request with the previous caller and location" />
    <wx:TextTemplate id="bulletImage4" runat="server" />
    <wx:Label id="Label1" runat="server" Text="Restart the process with the same information" />
  </form>
</body>
</html>
