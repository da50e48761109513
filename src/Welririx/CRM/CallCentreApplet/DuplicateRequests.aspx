<%@ Page Language="C#" Inherits="Welririx.CRM.CallCentre.DuplicateRequests" %>
<html>
<body>
  <form id="form1" runat="server">
    <wx:NavigationBar id="nbDupReq" runat="server">
      <wx:Button id="btnDupReqPrev" runat="server" Text="Previous" />
      <wx:Button id="button1" runat="server" Text="Add Call to Selected Request" />
      <wx:Button id="button2" runat="server" Text="Create New Request" />
    </wx:NavigationBar>
    <asp:Label id="Label1" runat="server" Text="Possible duplicate requests were found." />
    <wx:RadioButton id="rbAddCall" runat="server" GroupName="DupReq" Text="Add this call to the selected request" />
    <wx:RadioButton id="rbCreateReq" runat="server" GroupName="DupReq" Text="Create a new request" />
    <wx:Grid id="gdDuplication" runat="server" KeyColumn="ServReqNo">
      <wx:GridColumn id="gridColumn1" runat="server" Bind="ServReqNo" Title="Request" />
      <wx:GridColumn id="gridColumn2" runat="server" Bind="RequestType" Title="Request Type" />
      <wx:GridColumn id="gridColumn3" runat="server" Bind="RequestDate" Title="Date" />
      <wx:GridColumn id="gridColumn4" runat="server" Bind="Priority" Title="Priority" />
      <wx:GridColumn id="gridColumn5" runat="server" Bind="Resp" Title="Responsibility" />
      <wx:GridColumn id="DupReqAddr" runat="server" Bind="Address" Title="Address" />
    </wx:Grid>
    <wx:MapDrawer id="idDupRequests" runat="server" />
  </form>
</body>
</html>
