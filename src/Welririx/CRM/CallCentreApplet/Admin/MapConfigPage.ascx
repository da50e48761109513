<%@ Control Language="C#" %>
<wx:GroupBox id="gbMapDrawer" runat="server" GroupingText="Map">
  <wx:Label id="lblMapDrawerDefaultZoom" runat="server" Text="Default zoom level" />
  <wx:EditBox id="ebMapDrawerDefaultZoom" runat="server" DataType="Integer" />
</wx:GroupBox>
