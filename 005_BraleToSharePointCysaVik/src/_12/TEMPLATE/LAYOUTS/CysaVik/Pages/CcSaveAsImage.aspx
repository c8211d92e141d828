<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" EnableEventValidation="false" Inherits="BraleTo.SharePoint.CysaVik.Pages.CcSaveAsImage, BraleTo.SharePoint.CysaVik" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="litTitle" runat="server" Text="<%$Resources:CysaVik,SaveImagePage_Title%>" /></title>
</head>
<body>
<form id="frmSaveAsImage" runat="server">
<input type="hidden" id="hdnChartHtml" runat="server" />
<p><asp:Literal ID="litText" runat="server" Text="<%$Resources:CysaVik,SaveImagePage_Title%>" /></p>
</form>
<script type="text/javascript">
(function () {
    var match = /[?&]controlId=([^&]*)/.exec(window.location.search);
    var chart = match && window.opener ? window.opener.document.getElementById(decodeURIComponent(match[1])) : null;
    if (chart && !document.getElementById("hdnChartHtml").value) {
        document.getElementById("hdnChartHtml").value = encodeURIComponent(chart.outerHTML);
        document.forms[0].submit();
    }
})();
</script>
</body>
</html>
