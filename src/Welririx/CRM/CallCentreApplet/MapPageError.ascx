<%@ Control Language="C#" %>
<wx:HTMLComments id="HTMLCommentsErr" runat="server" />
