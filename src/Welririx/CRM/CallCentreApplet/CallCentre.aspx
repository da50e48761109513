<%@ Page Language="C#" Inherits="Welririx.CRM.CallCentre.CallCentre" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="navBar" runat="server">
      <wx:Button id="Button1" runat="server" Text="Save" />
      <wx:Button id="button2" runat="server" Text="New Issue" />
      <wx:Button id="Button3" runat="server" Text="Clear" />
      <wx:Button id="button4" runat="server" Text="Request Info" />
      <wx:Button id="Button9" runat="server" Text="Home" />
      <wx:Button id="Button10" runat="server" Text="Script" />
      <wx:Button id="Button11" runat="server" Text="Map" />
      <wx:Button id="Button12" runat="server" Text="Case Management" />
      <wx:Button id="Button13" runat="server" Text="Water Off" />
      <wx:Button id="Button14" runat="server" Text="Add Caller" />
    </wx:NavigationBar>
    <wx:GroupArea id="GroupArea1" runat="server">
      <wx:GroupBox id="GroupBox2" runat="server">
        <wx:TabPane id="tbCallCentre" runat="server"><wx:TabPage id="LocationCaller" runat="server"
          Title="Location / Caller" Moniker="Welririx.CRM.CallCentre.CallCentreApplet" OnSelectRule="OnSelectLocationCallerTab"></wx:TabPage><wx:TabPage id="ProblemDetails" runat="server"
          Title="Problem Details" Moniker="Welririx.CRM.CallCentre.CallCentreApplet" OnSelectRule="OnProblemDetailsSelected"></wx:TabPage></wx:TabPane>
      </wx:GroupBox>
      <wx:GroupBox id="gbRightPanel" runat="server">
        <wx:UserControlContainer id="uccRightPanel" runat="server" />
      </wx:GroupBox>
      <wx:GroupBox id="GroupBox3" runat="server">
        <wx:TabPane id="TabPane2" runat="server"><wx:TabPage id="tpJobsList" runat="server"
          Title="Jobs List" Moniker="Welririx.CRM.CallCentre.CallCentreApplet"></wx:TabPage><wx:TabPage id="tpAddrSearchResults" runat="server"
          Title="Address Search Results" Moniker="Welririx.CRM.CallCentre.CallCentreApplet"></wx:TabPage><wx:TabPage id="tpHistorySearch" runat="server"
          Title="History" Moniker="Welririx.CRM.CallCentre.CallCentreApplet" OnSelectRule="Rule_swpHistorySearchResults"></wx:TabPage><wx:TabPage id="WorkOrders" runat="server"
          Title="Work Orders" Moniker="Welririx.CRM.CallCentre.CallCentreApplet"></wx:TabPage></wx:TabPane>
      </wx:GroupBox>
    </wx:GroupArea>
  </form>
</body>
</html>
