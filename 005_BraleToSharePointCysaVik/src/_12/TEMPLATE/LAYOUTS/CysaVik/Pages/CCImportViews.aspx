<%@ Page Language="C#" AutoEventWireup="true" Inherits="BraleTo.SharePoint.CysaVik.Pages.CCImportViews, BraleTo.SharePoint.CysaVik" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="litTitle" runat="server" Text="<%$Resources:CysaVik,ImportViews_Title%>" /></title>
    <SharePoint:CssLink ID="CreateView_OwsCssLink" runat="server" />
    <link rel="stylesheet" type="text/css" href="/_layouts/CysaVik/Style/CysaVik.css" />
</head>
<body>
<form id="frmImportViews" runat="server" enctype="multipart/form-data">
<h2><asp:Literal ID="literal55" runat="server" Text="<%$Resources:CysaVik,ImportViews_Title%>" /></h2>
<p><asp:Literal ID="Literal2" runat="server" Text="<%$Resources:CysaVik,ImportViews_HeadingDescription%>" /></p>
<asp:Label ID="lblExceptionHandlingText" runat="server" CssClass="ms-error" Visible="false" />
<table class="cc-oc-form" cellspacing="0" cellpadding="4">
<tr><td class="cc-oc-section"><h3><asp:Literal ID="Literal3" runat="server" Text="<%$Resources:CysaVik,ImportViews_Section_Upload_Title%>" /></h3>
    <asp:Literal ID="Literal4" runat="server" Text="<%$Resources:CysaVik,ImportViews_Section_Upload_Description%>" /></td>
    <td><asp:Literal ID="Literal5" runat="server" Text="<%$Resources:CysaVik,ImportViews_Section_Upload_UploadFile%>" />
    <input type="file" id="fuViews" runat="server" />
    <asp:RequiredFieldValidator ID="rfvFile" runat="server" ControlToValidate="fuViews" Display="Dynamic" ErrorMessage="<%$Resources:CysaVik,ImportViews_Error_FileRequired%>" />
    <asp:RegularExpressionValidator ID="revFile" runat="server" ControlToValidate="fuViews" Display="Dynamic" ValidationExpression="^.+\.([xX][mM][lL]|1[vV][dD])$" ErrorMessage="<%$Resources:CysaVik,ImportViews_Error_FileExtension%>" /></td></tr>
</table>
<div class="cc-oc-buttons">
    <asp:Button ID="btnTopSubmit" runat="server" Text="<%$Resources:CysaVik,ImportViews_ButtonTitle_ImportViews%>" OnClick="btnSubmit_Click" />
    <asp:Button ID="btnTopCancel" runat="server" Text="<%$Resources:CysaVik,Page_Button_Cancel%>" OnClick="btnCancel_Click" CausesValidation="false" />
</div>
</form>
</body>
</html>
