<%@ Control Language="C#" %>
<wx:Grid id="gdHistory" runat="server" />
