<%@ Page Language="C#" AutoEventWireup="true" Inherits="BraleTo.SharePoint.CysaVik.Pages.CcExportCsv, BraleTo.SharePoint.CysaVik" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="litTitle" runat="server" Text="<%$Resources:CysaVik,ExportCsvViews_Title%>" /></title>
    <link rel="stylesheet" type="text/css" href="/_layouts/CysaVik/Style/CysaVik.css" />
</head>
<body>
<form id="frmExportCsv" runat="server">
<h2><asp:Literal ID="literal55" runat="server" Text="<%$Resources:CysaVik,ExportCsvViews_Title%>" /></h2>
<p><asp:Literal ID="Literal2" runat="server" Text="<%$Resources:CysaVik,ExportCsvViews_HeadingDescription%>" /></p>
<asp:Label ID="lblExceptionHandlingText" runat="server" CssClass="ms-error" Visible="false" />
<table class="cc-oc-form" cellspacing="0" cellpadding="4">
<tr><td class="cc-oc-section"><h3><asp:Literal ID="Literal3" runat="server" Text="<%$Resources:CysaVik,ExportCsvView_SectionChartLayout_Title%>" /></h3>
    <asp:Literal ID="Literal4" runat="server" Text="<%$Resources:CysaVik,ExportCsvView_SectionChartLayout_Description%>" /></td>
    <td><asp:Literal ID="Literal5" runat="server" Text="<%$Resources:CysaVik,ExportCsvView_SectionTreeDepth_Title%>" />
    <asp:DropDownList ID="ddlLevel" runat="server" />
    <asp:TextBox ID="txtDiagramDepth" runat="server" Visible="false" /></td></tr>
</table>
<div class="cc-oc-buttons">
    <asp:Button ID="btnTopSubmit" runat="server" Text="<%$Resources:CysaVik,ExportCsv_ButtonTitle_ExportViews%>" OnClick="btnSubmit_Click" />
    <asp:Button ID="btnTopCancel" runat="server" Text="<%$Resources:CysaVik,Page_Button_Cancel%>" OnClick="btnCancel_Click" />
</div>
</form>
</body>
</html>
