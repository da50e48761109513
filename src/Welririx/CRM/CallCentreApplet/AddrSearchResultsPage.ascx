<%@ Control Language="C#" %>
<wx:Grid id="AddrGrid" runat="server" />
