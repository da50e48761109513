<%@ Control Language="C#" %>
<wx:Grid id="gdLinkedRequests" runat="server" />
<wx:Grid id="gdWorkOrders1" runat="server" />
<wx:Grid id="gdAssetInsp" runat="server" />
<wx:Grid id="gdCases" runat="server" />
<wx:Grid id="gdOneOffCharges" runat="server" />
<wx:Grid id="gdIncidents" runat="server" />
