<%@ Control Language="C#" %>
<wx:UserControlContainer id="uccAddress" runat="server" AppletMoniker="Welririx.Property.AddressCompactApplet" />
<wx:EditBox id="StreetebStNum" runat="server" />
<wx:EditBox id="StreetebStName" runat="server" />
<wx:CheckBox id="CB_Water" runat="server" Text="Water" />
<wx:CheckBox id="CB_Sewer" runat="server" Text="Sewer" />
<wx:CheckBox id="cdLocationSet" runat="server" Visible="false" />
