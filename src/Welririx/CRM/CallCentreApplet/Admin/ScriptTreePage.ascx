<%@ Control Language="C#" Inherits="Welririx.CRM.CallCentre.MapPage2" %>
<wx:Tree id="theProblemTree" runat="server" />
<wx:Label id="Label1" runat="server" Text="Filter by request type, priority or category" />
<wx:EditBox id="EBFilterProblemType" runat="server" />
<wx:EditBox id="EBFilterProblemTypePriority" runat="server" />
<wx:EditBox id="EBFilterProblemTypeCategory" runat="server" />
<wx:EditBox id="ebName" runat="server" />
<wx:EditBox id="ebIcon" runat="server" />
<wx:EditBox id="ebUrl" runat="server" />
<wx:EditBox id="FileUpload1" runat="server" />
<wx:Label id="lblUrlType" runat="server" Text="URL type" />
<wx:DropDownBox id="ddUrlType" runat="server">
  <wx:DropDownItem runat="server" Text="File" Value="File" />
  <wx:DropDownItem runat="server" Text="URL" Value="URL" />
</wx:DropDownBox>
<wx:CheckBox id="cbIsInitiallyExpanded" runat="server" Text="Initially expanded" />
<wx:EditBox id="ebProblemCode" runat="server" Bind="ServiceRequest.RequestType.RequestType" />
<wx:EditBox id="ebRequestTypeDescription" runat="server" Bind="ServiceRequest.RequestType.RequestDescription" />
<wx:EditBox id="ebAccessControlID" runat="server" />
<wx:Button id="btnCreateAccessID" runat="server" Text="Create access ID" />
<wx:EditBox id="physicalPath" runat="server" />
<wx:EditBox id="urlPath" runat="server" />
