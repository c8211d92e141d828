<%@ Page Language="C#" AutoEventWireup="true" Inherits="BraleTo.SharePoint.CysaVik.Pages.CCManagePeople, BraleTo.SharePoint.CysaVik" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="litTitle" runat="server" Text="<%$Resources:CysaVik,ManagePeoplePage_Heading%>" /></title>
    <link rel="stylesheet" type="text/css" href="/_layouts/CysaVik/Style/CysaVik.css" />
    <script type="text/javascript" src="/_layouts/1033/CysaVikScript.js"></script>
</head>
<body>
<form id="frmManagePeople" runat="server">
<h2><asp:Literal ID="litHeading" runat="server" Text="<%$Resources:CysaVik,ManagePeoplePage_Heading%>" /></h2>
<p><asp:Literal ID="litHeadingDescription" runat="server" Text="<%$Resources:CysaVik,ManagePeoplePage_HeadingDescription%>" /></p>
<asp:Label ID="lblExceptionHandlingText" runat="server" CssClass="ms-error" Visible="false" />
<table class="cc-oc-form" cellspacing="0" cellpadding="4">
<tr><td class="cc-oc-section"><h3><asp:Literal ID="litDataSource" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionDataSource_Title%>" /></h3></td>
    <td><asp:RadioButtonList ID="rblDataSource" runat="server" AutoPostBack="true" OnSelectedIndexChanged="rblDataSource_SelectedIndexChanged">
        <asp:ListItem Value="0" Selected="True" Text="<%$Resources:CysaVik,ColourCoding_DataSource_Value_UserProfiles%>" />
        <asp:ListItem Value="1" Text="<%$Resources:CysaVik,ColourCoding_DataSource_Value_SharePointList%>" />
    </asp:RadioButtonList></td></tr>
<tr><td class="cc-oc-section"><h3><asp:RadioButton ID="rbSelectUsers" runat="server" GroupName="HideOption" Checked="true" Text="<%$Resources:CysaVik,ManagePeoplePage_EnterPeople_Heading%>" /></h3>
    <asp:Literal ID="litEnterPeopleDescription" runat="server" Text="<%$Resources:CysaVik,ManagePeoplePage_EnterPeople_Description%>" /></td>
    <td><SharePoint:PeopleEditor ID="ppManagePeople" runat="server" MultiSelect="true" Rows="3" AllowEmpty="false" SelectionSet="User,SPGroup" ValidatorEnabled="false" />
    <asp:TextBox ID="txtManagePeople" runat="server" TextMode="MultiLine" Rows="3" Columns="50" />
    <asp:Label ID="lblEmptyUsers" runat="server" CssClass="ms-error" /></td></tr>
<tr><td class="cc-oc-section"><h3><asp:RadioButton ID="rbFilter" runat="server" GroupName="HideOption" Text="<%$Resources:CysaVik,ManagePeoplePage_Filter_Heading%>" /></h3></td>
    <td><input type="hidden" id="hdnVisbleFilterCount" runat="server" value="2" />
    <div id="lblFilterControls" runat="server"></div>
    <asp:Label ID="lblEmptyFilterCondition" runat="server" CssClass="ms-error" /></td></tr>
</table>
<div class="cc-oc-buttons">
    <asp:Button ID="btnManagePeople" runat="server" Text="<%$Resources:CysaVik,ManagePeoplePage_AddButtonText%>" OnClick="btnManagePeople_Click" />
</div>
<h3><asp:Literal ID="litListHeading" runat="server" Text="<%$Resources:CysaVik,ManagePeoplePage_List_Heading%>" /></h3>
<p><asp:Literal ID="litListDescription" runat="server" Text="<%$Resources:CysaVik,ManagePeoplePage_List_Description%>" /></p>
<asp:Button ID="btnRemoveTop" runat="server" Text="<%$Resources:CysaVik,ManagePeoplePage_RemoveButton_Text%>" OnClick="btnUnhidePeople_Click" />
<SharePoint:SPGridView ID="gvManagePeople" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" OnRowDataBound="gvManagePeople_RowDataBound" CssClass="ms-listviewtable">
    <Columns>
        <asp:TemplateField>
            <HeaderTemplate><img src="/_layouts/images/unchecka.gif" alt="" onclick="selectAll1(this)" /></HeaderTemplate>
            <ItemTemplate><asp:CheckBox ID="chkColumn" runat="server" /></ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField HeaderText="<%$Resources:CysaVik,ManagePeoplePage_Criteria_HeaderText%>" />
    </Columns>
</SharePoint:SPGridView>
<asp:Button ID="btnRemoveBottom" runat="server" Text="<%$Resources:CysaVik,ManagePeoplePage_RemoveButton_Text%>" OnClick="btnUnhidePeople_Click" />
<div class="cc-oc-buttons">
    <asp:Button ID="btnCancel" runat="server" Text="<%$Resources:CysaVik,ManagePeoplePage_CancelButtonText%>" OnClick="btnCancel_Click" />
</div>
</form>
</body>
</html>
