<%@ Control Language="C#" %>
<wx:GroupBox id="gbLeakDetails" runat="server">
  <wx:Label id="lblLeakSource" runat="server" Text="Where is the water coming from?" />
  <wx:EditBox id="ebLeakSource" runat="server" />
  <wx:CheckBox id="cbPropertyAtRisk" runat="server" Text="Property at risk" />
</wx:GroupBox>
