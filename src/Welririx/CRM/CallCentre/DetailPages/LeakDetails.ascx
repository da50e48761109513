<%-- Stand-in data: the detail page the platform stand-in seeds for the water leak request type (stubs/Data). --%>
<%@ Control Language="C#" %>
<wx:GroupBox id="gbLeakDetails" runat="server">
  <wx:Label id="lblLeakSource" runat="server" Text="Where is the water coming from?" />
  <wx:EditBox id="ebLeakSource" runat="server" />
  <wx:CheckBox id="cbPropertyAtRisk" runat="server" Text="Property at risk" />
</wx:GroupBox>
