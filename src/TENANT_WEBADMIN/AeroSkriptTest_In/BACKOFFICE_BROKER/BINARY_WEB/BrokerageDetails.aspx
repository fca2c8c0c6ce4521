<%@ Page Language="C#" AutoEventWireup="true" Src="BrokerageDetails.aspx.cs" Inherits="BrokerageDetails" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <title>Brokerage and Charges</title>
    <link id="cssPerProduct" runat="server" rel="stylesheet" type="text/css" />
    <link id="stylePerProduct" runat="server" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="frmBrokerageDetails" runat="server">
        <asp:ScriptManager ID="smPledgeRequest" runat="server" />
        <h3><asp:Label ID="lblPageTitle" runat="server" /></h3>
        <div id="div_Brokerage" runat="server" class="brokerage">
            <table>
                <tr><td>Turnover</td><td><asp:Label ID="lblTurnOver" runat="server" /></td></tr>
                <tr class="total"><td><asp:Label ID="lblTotalCostTxt" runat="server" /></td><td><asp:Label ID="lblTotalCostBuy" runat="server" /></td></tr>
                <tr><td><asp:Label ID="lblBrokerageTxt" runat="server" /></td><td><asp:Label ID="lblBrokerage" runat="server" /></td></tr>
                <tr><td><asp:Label ID="lblTT" runat="server" /></td><td><asp:Label ID="lblSTT" runat="server" /></td></tr>
                <tr><td>Exchange Transaction Charges</td><td><asp:Label ID="lblTransCharge" runat="server" /></td></tr>
                <tr><td>GST</td><td><asp:Label ID="lblGST" runat="server" /></td></tr>
                <tr><td>Stamp Duty</td><td><asp:Label ID="lblStampDuty" runat="server" /></td></tr>
                <tr><td>SEBI Fees</td><td><asp:Label ID="lblSEBICharge" runat="server" /></td></tr>
                <tr><td>DP Charges</td><td><asp:Label ID="lblDPCharge" runat="server" /></td></tr>
                <tr><td>Clearing Charges</td><td><asp:Label ID="lblClearingCharge" runat="server" /></td></tr>
            </table>
            <p class="disclaimer"><asp:Label ID="lblDisclaimer" runat="server" /></p>
        </div>
        <div id="div_Brokerror" runat="server" class="error" visible="false">
            <asp:Label ID="lblErr" runat="server" />
            <asp:Button ID="btnBrokerageErr" runat="server" Text="Retry" OnClick="btnBrokerageErr_Click" />
        </div>
        <asp:Button ID="btnClose" runat="server" Text="Close" OnClick="btnClose_Click" />
    </form>
</body>
</html>
