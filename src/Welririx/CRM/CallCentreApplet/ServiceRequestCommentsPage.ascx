<%@ Control Language="C#" %>
<wx:HTMLComments id="SRComments" runat="server" Bind="ServiceRequest.Comments" />
