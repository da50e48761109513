<%@ Control Language="C#" %>
<wx:Grid id="gdOtherCalls" runat="server" KeyColumn="CustomerCallKey">
  <wx:GridColumn id="gcCallDateTime" runat="server" Bind="CallDateTime" Title="Call Date" />
  <wx:GridColumn id="gcFirstName" runat="server" Bind="FirstName" Title="First Name" />
  <wx:GridColumn id="gcLastName" runat="server" Bind="LastName" Title="Last Name" />
</wx:Grid>
