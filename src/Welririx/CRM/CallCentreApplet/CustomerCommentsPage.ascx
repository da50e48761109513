<%@ Control Language="C#" %>
<wx:HTMLComments id="CustomerComments" runat="server" Bind="CustomerCall.Comments" />
