<%@ Page Language="C#" AutoEventWireup="true" Inherits="BraleTo.SharePoint.CysaVik.Pages.CCManageFields, BraleTo.SharePoint.CysaVik" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="litTitle" runat="server" Text="<%$Resources:CysaVik,ManageFields_PageHeader%>" /></title>
    <link rel="stylesheet" type="text/css" href="/_layouts/CysaVik/Style/CysaVik.css" />
    <script type="text/javascript" src="/_layouts/1033/CysaVikScript.js"></script>
</head>
<body>
<form id="frmManageFields" runat="server">
<h2><asp:Literal ID="litHeading" runat="server" Text="<%$Resources:CysaVik,ManageFields_Heading%>" /></h2>
<asp:Label ID="lblExceptionHandlingText" runat="server" CssClass="ms-error" Visible="false" />
<table class="cc-oc-form" cellspacing="0" cellpadding="4">
<tr><td class="cc-oc-section"><h3><asp:Literal ID="litDataSourceTitle" runat="server" Text="<%$Resources:CysaVik,ManageFields_SelectDataSource_Title%>" /></h3>
    <asp:Literal ID="litDataSourceDescription" runat="server" Text="<%$Resources:CysaVik,ManageFields_SelectDataSource_Description%>" /></td>
    <td><asp:RadioButtonList ID="rblDataSource" runat="server" AutoPostBack="true" OnSelectedIndexChanged="rblDataSource_SelectedIndexChanged">
        <asp:ListItem Value="UserProfile" Selected="True" Text="<%$Resources:CysaVik,ColourCoding_DataSource_Value_UserProfiles%>" />
        <asp:ListItem Value="SharePointList" Text="<%$Resources:CysaVik,ColourCoding_DataSource_Value_SharePointList%>" />
    </asp:RadioButtonList></td></tr>
<tr><td class="cc-oc-section"><h3><asp:Literal ID="litGroupTitle" runat="server" Text="<%$Resources:CysaVik,ManageFields_SelectGroup_Title%>" /></h3>
    <asp:Literal ID="litGroupDescription" runat="server" Text="<%$Resources:CysaVik,ManageFields_SelectGroup_Description%>" /></td>
    <td><SharePoint:PeopleEditor ID="ppRestrictedFields" runat="server" MultiSelect="false" SelectionSet="SPGroup" AllowEmpty="false" /></td></tr>
<tr><td class="cc-oc-section"><h3><asp:Literal ID="litPropertiesTitle" runat="server" Text="<%$Resources:CysaVik,ManageFields_SelectProperties_Heading%>" /></h3>
    <asp:Literal ID="litPropertiesDescription" runat="server" Text="<%$Resources:CysaVik,ManageFields_SelectProperties_Description%>" /></td>
    <td><input type="hidden" id="hdnSelectedColumns" runat="server" />
    <table><tr>
    <td><asp:ListBox ID="lstbxDisplaySource" runat="server" Rows="10" SelectionMode="Multiple" /></td>
    <td><asp:Button ID="btnAddDisplayColumn" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_Add_Column_Text%>" /><br />
        <asp:Button ID="btnRemoveRestrictedFields" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_Remove_Column_Text%>" /></td>
    <td><asp:ListBox ID="lstbxDisplayDestination" runat="server" Rows="10" SelectionMode="Multiple" /></td>
    </tr></table></td></tr>
</table>
<div class="cc-oc-buttons">
    <asp:Button ID="btnAddRestrictedFields" runat="server" Text="<%$Resources:CysaVik,ManageFields_ButtonText_Add%>" OnClick="btnAddRestrictedFields_Click" />
</div>
<h3><asp:Literal ID="litGridHeading" runat="server" Text="<%$Resources:CysaVik,ManageFields_Grid_Heading%>" /></h3>
<p><asp:Literal ID="litGridDescription" runat="server" Text="<%$Resources:CysaVik,ManageFields_Grid_Description%>" /></p>
<asp:Button ID="btnEdit" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_ModifyMessage%>" OnClick="btnEdit_Click" />
<asp:Button ID="btnDeleteFieldsTop" runat="server" Text="<%$Resources:CysaVik,ManageFields_ButtonText_Delete%>" OnClick="btnDelete_Click" />
<SharePoint:SPDataSource ID="spdManageFields" runat="server" />
<SharePoint:SPGridView ID="gvManageFields" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" EmptyDataText="<%$Resources:CysaVik,ManageFields_Grid_EmptyText%>" CssClass="ms-listviewtable">
    <Columns>
        <asp:TemplateField>
            <HeaderTemplate><asp:Image ID="imgSelectAllHeader" runat="server" ImageUrl="/_layouts/images/unchecka.gif" onclick="selectAll1(this)" /></HeaderTemplate>
            <ItemTemplate><asp:CheckBox ID="chkColumn" runat="server" /></ItemTemplate>
        </asp:TemplateField>
        <asp:BoundField DataField="Group" HeaderText="<%$Resources:CysaVik,ManageFields_SelectGroup_Title%>" />
        <asp:BoundField DataField="RestrictedFields" HeaderText="<%$Resources:CysaVik,ManageFields_Grid_Heading%>" />
        <asp:BoundField DataField="DataSource" HeaderText="<%$Resources:CysaVik,ManageFields_SelectDataSource_Title%>" />
    </Columns>
</SharePoint:SPGridView>
<asp:Image ID="imgSelectAll" runat="server" ImageUrl="/_layouts/images/unchecka.gif" AlternateText="Select all" />
<asp:Button ID="btnDeleteBottom" runat="server" Text="<%$Resources:CysaVik,ManageFields_ButtonText_Delete%>" OnClick="btnDelete_Click" />
</form>
</body>
</html>
