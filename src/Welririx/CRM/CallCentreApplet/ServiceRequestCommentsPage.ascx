<%@ Control Language="C#" %>
<wx:HTMLComments id="SRComments" runat="server" />
