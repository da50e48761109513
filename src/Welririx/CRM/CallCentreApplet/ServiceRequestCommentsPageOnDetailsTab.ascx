<%@ Control Language="C#" %>
<wx:HTMLComments id="SRCommentsOnDetailsTab" runat="server" />
