<%@ Control Language="C#" %>
<wx:UserControlContainer id="UCCDetailPage" runat="server" />
