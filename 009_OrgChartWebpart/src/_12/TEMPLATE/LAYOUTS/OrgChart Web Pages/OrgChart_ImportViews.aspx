<%@ Page Language="C#" AutoEventWireup="true" EnableSessionState="True" Inherits="OrgChart_Webpart.OrgChart_ImportViews, OrgChart_Webpart" %>
<html>
<head>
    <title>1OrgChart: Import Views</title>
</head>
<body style="font-family: Verdana, sans-serif; font-size: 8pt">
    <form id="frmImportViews" runat="server" enctype="multipart/form-data">
        <h3>Import Views</h3>
        <p>Choose a view definition file (.1vd) exported from a 1OrgChart web part.</p>
        <asp:Label ID="lblError" runat="server" ForeColor="Red" EnableViewState="false" /><br />
        <input type="file" id="fuViews" runat="server" accept=".1vd" /><br /><br />
        <asp:Button ID="btnSubmit" runat="server" Text="Import" OnClick="btnSubmit_Click" />
        <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
    </form>
</body>
</html>
