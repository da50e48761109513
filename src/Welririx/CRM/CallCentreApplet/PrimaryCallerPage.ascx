<%@ Control Language="C#" %>
<wx:EditBox id="ebCallTakenByName" runat="server" Enabled="false" />
<wx:EditBox id="ebCallDuration" runat="server" Enabled="false" />
<wx:EditBox id="ebContactLastName" runat="server" />
<wx:UserControlContainer id="uccContact" runat="server" AppletMoniker="Welririx.Resources.ContactControlApplet" />
<wx:CheckBox id="CB_Owner" runat="server" Text="Owner" />
<wx:CheckBox id="CB_Tenant" runat="server" Text="Tenant" />
