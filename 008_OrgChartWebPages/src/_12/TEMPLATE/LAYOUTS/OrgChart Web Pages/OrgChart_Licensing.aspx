<%@ Page Language="C#" AutoEventWireup="true" Inherits="OrgChart_WebPages.OrgChart_Licensing" EnableSessionState="True" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Register 1OrgChart</title>
    <SharePoint:CssLink ID="Licensing_OwsCssLink" runat="server" />
    <script type="text/javascript">
        function validateControls(companyId, productId, versionId, keyId) {
            var ids = [companyId, productId, versionId, keyId];
            for (var i = 0; i < ids.length; i++) {
                var control = document.getElementById(ids[i]);
                if (control == null || control.value == null || control.value.replace(/\s/g, "") == "") {
                    alert("Fill in every field before registering.");
                    return false;
                }
            }
            return true;
        }
        function ReturnToParentPage(idHiddenReturnValue) {
            var hidden = document.getElementById(idHiddenReturnValue);
            window.returnValue = hidden != null ? hidden.value : "false";
            window.close();
            return false;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Literal ID="literal" runat="server" Text="<h2>Register 1OrgChart</h2>" />
        <table id="OuterTable" runat="server">
            <tr><td><asp:Label ID="LonginCustomValidator" runat="server" ForeColor="Red" /></td></tr>
            <tr><td>
                <table id="tblRegistrationInner" runat="server">
                    <tr><td><asp:Label ID="LblCompanyName" runat="server" Text="Company name" /></td>
                        <td><asp:TextBox ID="TxtCompanyName" runat="server" /></td></tr>
                    <tr><td><asp:Label ID="LblProductName" runat="server" Text="Product" /></td>
                        <td><asp:DropDownList ID="DDListProductName" runat="server" /></td></tr>
                    <tr><td><asp:Label ID="LblVersionNumber" runat="server" Text="Version" /></td>
                        <td><asp:TextBox ID="TxtVersionNumber" runat="server" Text="1.0.0.0" /></td></tr>
                    <tr><td><asp:Label ID="LblRegistrationKey" runat="server" Text="Registration key" /></td>
                        <td><asp:TextBox ID="TxtLicenseKey" runat="server" /></td></tr>
                    <tr><td colspan="2">
                        <asp:Button ID="BtnRegister" runat="server" Text="Register" OnClick="BtnRegister_Click" />
                        <asp:Button ID="BtnLater" runat="server" Text="Later" OnClick="BtnLater_Click" />
                        <asp:Button ID="BtnCancel" runat="server" Text="Cancel" OnClick="BtnCancel_Click" />
                    </td></tr>
                </table>
            </td></tr>
            <tr><td>
                <table id="TblMessage" runat="server">
                    <tr><td><asp:Label ID="LblMessage" runat="server" /></td></tr>
                    <tr><td><asp:Button ID="BtnOk" runat="server" Text="OK" /></td></tr>
                </table>
            </td></tr>
        </table>
        <asp:Literal ID="literal1" runat="server" />
        <input type="hidden" id="HiddenReturnValue" runat="server" value="false" />
    </form>
</body>
</html>
