<%@ Control Language="C#" Inherits="Welririx.CRM.CallCentre.ProblemDetailsPage" %>
<wx:GroupArea id="gaProblemCode" runat="server">
  <wx:Tree id="theProblemTree" runat="server" />
</wx:GroupArea>
<wx:TabPane id="tpProblemDetailsPanel" runat="server"><wx:TabPage id="tabProblemDetailsPanel" runat="server"
  Title="Service Request" Moniker="Welririx.CRM.CallCentre.CallCentreApplet"></wx:TabPage></wx:TabPane>
<wx:TabPane id="tpComments" runat="server"><wx:TabPage id="tabCustomerCommentsOnDetailsTab" runat="server"
  Title="Customer Comments" Moniker="Welririx.CRM.CallCentre.CallCentreApplet"></wx:TabPage><wx:TabPage id="tabServiceRequestCommentsOnDetailsTab" runat="server"
  Title="Service Request Comments" Moniker="Welririx.CRM.CallCentre.CallCentreApplet"></wx:TabPage></wx:TabPane>
