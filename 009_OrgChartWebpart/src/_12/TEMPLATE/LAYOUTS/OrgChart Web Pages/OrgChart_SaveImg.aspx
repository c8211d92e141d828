<%@ Page Language="C#" AutoEventWireup="true" Inherits="OrgChart_Webpart.OrgChart_SaveImg, OrgChart_Webpart" %>
<html>
<head>
    <title>1OrgChart: Save as Image</title>
</head>
<body style="font-family: Verdana, sans-serif; font-size: 8pt">
    <form id="frmSaveImg" runat="server">
        <asp:Label ID="lblError" runat="server" ForeColor="Red" />
    </form>
</body>
</html>
