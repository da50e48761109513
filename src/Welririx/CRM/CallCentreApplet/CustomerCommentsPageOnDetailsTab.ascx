<%@ Control Language="C#" %>
<wx:HTMLComments id="CustomerCommentsOnDetailsTab" runat="server" />
