<%@ Control Language="C#" %>
<wx:Grid id="SystemSearchGrid" runat="server" SearchMoniker="Welririx.CRM.DetailPage" KeyColumn="DetailPageKey">
  <wx:GridColumn id="gcDetailPageKey" runat="server" Bind="DetailPageKey" />
  <wx:GridColumn id="gcClassName" runat="server" Bind="ClassName" />
  <wx:GridColumn id="gcDescription" runat="server" Bind="ClassDescription" />
</wx:Grid>
