<%@ Control Language="C#" %>
<wx:GroupBox id="gbHomePage" runat="server" />
