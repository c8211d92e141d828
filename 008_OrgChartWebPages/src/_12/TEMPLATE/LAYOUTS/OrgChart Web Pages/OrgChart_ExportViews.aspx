<%@ Page Language="C#" AutoEventWireup="true" Inherits="OrgChart_WebPages.OrgChart_ExportViews" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><SharePoint:EncodedLiteral ID="Title" runat="server" Text="Export Views" /></title>
    <SharePoint:CssLink ID="CreateView_OwsCssLink" runat="server" />
</head>
<body>
    <form id="form1" runat="server">
        <h2><asp:Literal ID="literal55" runat="server" Text="Export Views" /></h2>
        <asp:Label ID="lblExceptionHandlingText" runat="server" ForeColor="Red" />
        <p><asp:Literal ID="Literal2" runat="server" Text="Save the views of this organization chart to a file (views.1vd)." /></p>
        <p><asp:Literal ID="Literal3" runat="server" Text="Views to export:" /></p>
        <asp:RadioButtonList ID="rblViewTypes" runat="server">
            <asp:ListItem Value="INVALID_AUDIENCE_TYPE" Text="All views" Selected="True" />
            <asp:ListItem Value="PUBLIC_AUDIENCE" Text="Public views" />
            <asp:ListItem Value="PRIVATE_AUDIENCE" Text="Private views" />
        </asp:RadioButtonList>
        <p><asp:Literal ID="Literal4" runat="server" Text="The file can be imported into another 1OrgChart web part." /></p>
        <asp:Literal ID="Literal5" runat="server" />
        <div>
            <asp:Button ID="btnTopSubmit" runat="server" Text="Export" OnClick="btnSubmit_Click" />
            <asp:Button ID="btnTopCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
        </div>
    </form>
</body>
</html>
