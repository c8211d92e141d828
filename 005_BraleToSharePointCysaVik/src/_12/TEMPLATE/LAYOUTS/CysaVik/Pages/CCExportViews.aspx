<%@ Page Language="C#" AutoEventWireup="true" Inherits="BraleTo.SharePoint.CysaVik.Pages.CCExportViews, BraleTo.SharePoint.CysaVik" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="litTitle" runat="server" Text="<%$Resources:CysaVik,ExportViews_Title%>" /></title>
    <SharePoint:CssLink ID="CreateView_OwsCssLink" runat="server" />
    <link rel="stylesheet" type="text/css" href="/_layouts/CysaVik/Style/CysaVik.css" />
</head>
<body>
<form id="frmExportViews" runat="server">
<h2><asp:Literal ID="literal55" runat="server" Text="<%$Resources:CysaVik,ExportViews_Title%>" /></h2>
<p><asp:Literal ID="Literal2" runat="server" Text="<%$Resources:CysaVik,ExportViews_HeadingDescription%>" /></p>
<asp:Label ID="lblExceptionHandlingText" runat="server" CssClass="ms-error" Visible="false" />
<table class="cc-oc-form" cellspacing="0" cellpadding="4">
<tr><td class="cc-oc-section"><h3><asp:Literal ID="Literal3" runat="server" Text="<%$Resources:CysaVik,ExportViews_SectionViewType_Title%>" /></h3>
    <asp:Literal ID="Literal4" runat="server" Text="<%$Resources:CysaVik,ExportViews_SectionViewType_Description%>" /></td>
    <td><asp:Literal ID="Literal5" runat="server" Text="<%$Resources:CysaVik,ExportViews_SectionViewType_ViewType%>" />
    <asp:RadioButtonList ID="rblViewTypes" runat="server">
        <asp:ListItem Value="None" Selected="True" Text="<%$Resources:CysaVik,ExportViews_AllViews%>" />
        <asp:ListItem Value="Public" Text="<%$Resources:CysaVik,ExportViews_PublicViews%>" />
        <asp:ListItem Value="Private" Text="<%$Resources:CysaVik,ExportViews_PrivateViews%>" />
    </asp:RadioButtonList></td></tr>
</table>
<div class="cc-oc-buttons">
    <asp:Button ID="btnTopSubmit" runat="server" Text="<%$Resources:CysaVik,ExportViews_ButtonTitle_ExportViews%>" OnClick="btnSubmit_Click" />
    <asp:Button ID="btnTopCancel" runat="server" Text="<%$Resources:CysaVik,Page_Button_Cancel%>" OnClick="btnCancel_Click" />
</div>
</form>
</body>
</html>
