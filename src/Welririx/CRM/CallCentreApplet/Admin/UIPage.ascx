<%@ Control Language="C#" Inherits="Welririx.CRM.CallCentre.UIPage" %>
<wx:GroupBox id="gbScript" runat="server" GroupingText="Script">
  <wx:DropDownBox id="ddbScriptLookupMethod" runat="server">
    <wx:DropDownItem runat="server" Text="Tree" Value="Tree" />
    <wx:DropDownItem runat="server" Text="Drop-down lists" Value="DropDownList" />
    <wx:DropDownItem runat="server" Text="Text entry" Value="TextEntry" />
  </wx:DropDownBox>
  <wx:CheckBox id="cbDisableAfterSave" runat="server" Text="Disable controls after save" />
  <wx:CheckBox id="cbPromptIfSaved" runat="server" Text="Prompt if already saved" />
  <wx:EditBox id="ebPromptIfSavedMessage" runat="server" />
</wx:GroupBox>
<wx:GroupBox id="gbScriptWindowFrame" runat="server" GroupingText="Script window">
  <wx:EditBox id="ebScriptWindowHeight" runat="server" DataType="Integer" />
</wx:GroupBox>
<wx:GroupBox id="gbDropDownProperties" runat="server" GroupingText="Drop-down boxes">
  <wx:EditBox id="ebDropDownLeft" runat="server" DataType="Integer" />
  <wx:EditBox id="ebDropDownTop" runat="server" DataType="Integer" />
  <wx:EditBox id="ebDropDownWidth" runat="server" DataType="Integer" />
  <wx:EditBox id="ebDropDownSpace" runat="server" DataType="Integer" />
  <wx:Label id="Label1" runat="server" Text="Blank selection text" />
  <wx:EditBox id="ebDropDownBlankSelection" runat="server" />
</wx:GroupBox>
<wx:GroupBox id="gbHomePage" runat="server" GroupingText="Home page">
  <wx:EditBox id="ebHomePageUrl" runat="server" />
  <wx:Button id="btnHomePageUrlPopup" runat="server" Text="Browse" />
  <wx:Label id="lblHomepageUrlType" runat="server" Text="URL type" />
  <wx:DropDownBox id="ddHomePageUrlType" runat="server">
    <wx:DropDownItem runat="server" Text="File" Value="File" />
    <wx:DropDownItem runat="server" Text="URL" Value="URL" />
  </wx:DropDownBox>
</wx:GroupBox>
<wx:GroupBox id="gbFormulae" runat="server" GroupingText="Formulae">
  <wx:EditBox id="EBDefaultValueFormula" runat="server" />
  <wx:EditBox id="EBOnSavePromptFormula" runat="server" />
  <wx:EditBox id="EBAddCallFormula" runat="server" />
  <wx:EditBox id="EBSwitchToDetail" runat="server" />
  <wx:EditBox id="ebFromAddressFormula" runat="server" />
  <wx:EditBox id="ebFromContactFormula" runat="server" />
  <wx:EditBox id="ebBeforeSaveFormula" runat="server" />
</wx:GroupBox>
<wx:GroupBox id="gbAlwaysEditableControls" runat="server" GroupingText="Always editable controls">
  <wx:EditBox id="ebCantEditControl" runat="server" />
  <wx:Button id="Button1" runat="server" Text="Add" />
  <wx:Grid id="gdAlwaysEditableControls" runat="server" KeyColumn="ControlID">
    <wx:GridColumn id="ControlID" runat="server" Bind="ControlID" />
  </wx:Grid>
</wx:GroupBox>
<wx:GroupBox id="Groupbox1" runat="server" GroupingText="Always disabled controls">
  <wx:EditBox id="ebAddAlwaysDisabledControl" runat="server" />
  <wx:Button id="btnAddAlwaysDisabledControl" runat="server" Text="Add" />
  <wx:Grid id="gdAlwaysDisabledControls" runat="server" KeyColumn="gcAlwaysDisabledControlID">
    <wx:GridColumn id="gcAlwaysDisabledControlID" runat="server" Bind="gcAlwaysDisabledControlID" />
  </wx:Grid>
</wx:GroupBox>
