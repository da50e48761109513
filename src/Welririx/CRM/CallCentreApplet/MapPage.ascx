<%@ Control Language="C#" %>
<wx:MapDrawer id="Map1" runat="server" />
