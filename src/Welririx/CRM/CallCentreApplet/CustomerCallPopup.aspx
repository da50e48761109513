<%@ Page Language="C#" Inherits="Welririx.CRM.CallCentre.CustomerCallPopup" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server">
      <wx:Button id="btnSave" runat="server" Text="Save" />
    </wx:NavigationBar>
    <wx:GroupBox id="GroupBox1" runat="server">
      <wx:EditBox id="ebCallTakenBy" runat="server" />
      <wx:EditBox id="ebCallDuration" runat="server" />
      <wx:CheckBox id="cbSetAsPrimaryCaller" runat="server" Text="Set as primary caller" />
    </wx:GroupBox>
    <wx:EditBox id="ebContactLastName" runat="server" />
    <wx:UserControlContainer id="uccContact" runat="server" AppletMoniker="Welririx.Resources.ContactControlApplet" />
  </form>
</body>
</html>
