<%@ Control Language="C#" Inherits="Welririx.CRM.CallCentre.ScriptPage" %>
<wx:GroupBox id="gbScript" runat="server">
  <wx:TextTemplate id="ttScriptLinks" runat="server">
    <wx:Label id="ScriptLink2" runat="server" />
    <wx:Label id="ScriptLink3" runat="server" />
    <wx:Label id="ScriptLink4" runat="server" />
    <wx:Label id="ScriptLink5" runat="server" />
    <wx:Label id="ScriptLink6" runat="server" />
    <wx:Label id="ScriptLink7" runat="server" />
    <wx:Label id="ScriptLink8" runat="server" />
    <wx:Label id="ScriptLink9" runat="server" />
  </wx:TextTemplate>
  <wx:HTMLComments id="htScriptContent" runat="server" />
</wx:GroupBox>
