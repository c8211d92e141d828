<%@ Page Language="C#" AutoEventWireup="true" Inherits="BraleTo.SharePoint.CysaVik.Pages.CCCreateView, BraleTo.SharePoint.CysaVik" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="CysaVik" Namespace="BraleTo.SharePoint.CysaVik.Controls" Assembly="BraleTo.SharePoint.CysaVik" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><SharePoint:EncodedLiteral ID="title" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_Title%>" /></title>
    <SharePoint:CssLink ID="CreateView_OwsCssLink" runat="server" />
    <link rel="stylesheet" type="text/css" href="/_layouts/CysaVik/Style/CysaVik.css" />
    <script type="text/javascript" src="/_layouts/1033/CysaVikScript.js"></script>
</head>
<body>
<form id="frmCreateView" runat="server">
<h2><asp:Literal ID="literal55" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_Title%>" /></h2>
<p><asp:Literal ID="literal1" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_HeadingDescription%>" /></p>
<asp:Label ID="lblExceptionHandlingText" runat="server" CssClass="ms-error" Visible="false" />
<div class="cc-oc-buttons">
    <asp:Button ID="btnTopDelete" runat="server" Text="<%$Resources:CysaVik,Page_Button_Delete%>" OnClick="btnDelete_Click" />
    <asp:Button ID="btnTopSubmit" runat="server" Text="<%$Resources:CysaVik,Page_Button_Ok%>" OnClick="btnSubmit_Click" />
    <asp:Button ID="btnTopCancel" runat="server" Text="<%$Resources:CysaVik,Page_Button_Cancel%>" OnClick="btnCancel_Click" CausesValidation="false" />
</div>
<table class="cc-oc-form" cellspacing="0" cellpadding="4">
<tr><td class="cc-oc-section"><h3><asp:Literal ID="literal2" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionName_Title%>" /></h3>
    <asp:Literal ID="literal3" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionName_Description%>" /></td>
    <td><asp:Literal ID="literal4" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionName_ViewName%>" /><br />
    <asp:TextBox ID="txtViewName" runat="server" MaxLength="255" /><br />
    <asp:CheckBox ID="chbDefaultView" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionName_DefaultViewChechBox%>" /><br />
    <asp:Literal ID="literal5" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionName_PublicViewDescription%>" /></td></tr>

<tr><td class="cc-oc-section"><h3><asp:Literal ID="literal6" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionDataSource_Title%>" /></h3>
    <asp:Literal ID="literal7" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionOrganisationalChartDataSource_Description%>" /></td>
    <td><input type="hidden" id="hdnDataSourceState" runat="server" value="1" />
    <asp:Literal ID="literal8" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionOrganisationalChartDataSource_Radiobtn_Heading%>" />
    <asp:RadioButtonList ID="rBListProfileDataBase" runat="server" AutoPostBack="true" OnSelectedIndexChanged="UPforProfileDataBase_ChechedChanged">
        <asp:ListItem Value="0" Selected="True" Text="<%$Resources:CysaVik,CreateViewPage_SectionOrganisationalChartDataSource_Radiobtn_ProfileDataBase%>" />
        <asp:ListItem Value="1" Text="<%$Resources:CysaVik,CreateViewPage_SectionOrganisationalChartDataSource_Radiobtn_CustomList%>" />
    </asp:RadioButtonList>
    <asp:Literal ID="literal9" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionCustomListUrl_ProvideUrl%>" />
    <asp:TextBox ID="txtUserInfoListUrl" runat="server" AutoPostBack="true" OnTextChanged="txtUserInfoListUrl_TextChanged" />
    <input type="image" id="btnListPicker" runat="server" src="/_layouts/images/CysaVik/Blank.gif" alt="Select List" />
    <asp:TextBox ID="ListTextBox" runat="server" style="display:none" /></td></tr>

<tr><td class="cc-oc-section"><h3><asp:Literal ID="literal10" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionOrganisationalHierarchy_Title%>" /></h3>
    <asp:Literal ID="literal11" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionOrganisationalHierarchy_Description%>" /></td>
    <td><input type="hidden" id="hdnOrgHierarchyState" runat="server" value="1" />
    <asp:Literal ID="literal12" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionOrganisationalHierarchy_RadioBtns_Heading%>" />
    <table id="tblOrgHierarchy" runat="server">
    <tr><td><asp:RadioButton ID="rbOrganisation" runat="server" GroupName="OrgHierarchy" Checked="true" AutoPostBack="true" OnCheckedChanged="rbOrgHierarchy_CheckedChanged" />
        <asp:Literal ID="literal13" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionOrganisationalHierarchy_RadioBtns_Organisation%>" /></td></tr>
    <tr><td><asp:RadioButton ID="rbDepartment" runat="server" GroupName="OrgHierarchy" AutoPostBack="true" OnCheckedChanged="rbOrgHierarchy_CheckedChanged" />
        <asp:Literal ID="literal14" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionOrganisationalHierarchy_RadioBtns_Department%>" />
        <CysaVik:CustomEntityEditor ID="entityPickerDept" runat="server" MultiSelect="false" AllowTypeIn="true" /></td></tr>
    <tr><td><asp:RadioButton ID="rbPerson" runat="server" GroupName="OrgHierarchy" AutoPostBack="true" OnCheckedChanged="rbOrgHierarchy_CheckedChanged" />
        <asp:Literal ID="literal15" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionOrganisationalHierarchy_RadioBtns_Person%>" />
        <SharePoint:PeopleEditor ID="peopleEditorAdmins" runat="server" MultiSelect="false" SelectionSet="User" ValidatorEnabled="false" />
        <asp:TextBox ID="txtPeopleEditor" runat="server" />
        <asp:Literal ID="literal16" runat="server" /></td></tr>
    </table></td></tr>

<tr><td class="cc-oc-section"><h3><asp:Literal ID="literal17" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionChartLayout_Title%>" /></h3>
    <asp:Literal ID="literal18" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionChartLayout_Description%>" /></td>
    <td><input type="hidden" id="hdnChartLayoutState" runat="server" value="1" />
    <asp:Literal ID="literal19" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_TreeDepth%>" />
    <asp:DropDownList ID="ddlLevel" runat="server" />
    <asp:DropDownList ID="ddlTargetGroup" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlTargetGroup_SelectedIndexChanged" Visible="false" /></td></tr>

<tr><td class="cc-oc-section"><h3><asp:Literal ID="literal20" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionPeopleCards_Title%>" /></h3>
    <asp:Literal ID="literal54" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionPeopleCards_Description%>" /></td>
    <td><input type="hidden" id="hdnPeopleCardState" runat="server" value="1" />
    <asp:RadioButton ID="rbPeopleCardYes" runat="server" GroupName="PeopleCard" />
    <asp:Literal ID="literal21" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionPeopleCards_Heading1%>" />
    <asp:TextBox ID="tbxPeopleCardWidth" runat="server" Columns="5" />
    <asp:DropDownList ID="ddlPeopleCardWidthUnit" runat="server">
        <asp:ListItem Value="Pixels" Text="<%$Resources:CysaVik,Enum_WidthUnits_Pixels%>" />
        <asp:ListItem Value="Centimeters" Text="<%$Resources:CysaVik,Enum_WidthUnits_Centimeters%>" />
        <asp:ListItem Value="Inches" Text="<%$Resources:CysaVik,Enum_WidthUnits_Inches%>" />
        <asp:ListItem Value="Millimeters" Text="<%$Resources:CysaVik,Enum_WidthUnits_Millimeters%>" />
        <asp:ListItem Value="Points" Text="<%$Resources:CysaVik,Enum_WidthUnits_Points%>" />
        <asp:ListItem Value="Picas" Text="<%$Resources:CysaVik,Enum_WidthUnits_Picas%>" />
    </asp:DropDownList>
    <asp:Literal ID="literal53" runat="server" /><br />
    <asp:RadioButton ID="rbPeopleCardNo" runat="server" GroupName="PeopleCard" Checked="true" />
    <asp:Literal ID="literal52" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionPeopleCards_RadioBtns_No_Description%>" /></td></tr>

<tr><td class="cc-oc-section"><h3><asp:Literal ID="literal22" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionOnlinePresence_Title%>" /></h3>
    <asp:Literal ID="literal23" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionOnlinePresence_Description%>" /></td>
    <td><input type="hidden" id="hdnOnlinePresenceState" runat="server" value="1" />
    <asp:Literal ID="literal24" runat="server" />
    <asp:CheckBox ID="chbOnlinePrsnChart" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionOnlinePresence_DisplayCheck%>" />
    <asp:CheckBox ID="chbOnlinePrsnTree" runat="server" Visible="false" />
    <asp:CheckBox ID="chbOnlinePrsnList" runat="server" Visible="false" />
    <asp:Literal ID="literal25" runat="server" /></td></tr>

<tr><td class="cc-oc-section"><h3><asp:Literal ID="literal26" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionProfilePicture_Title%>" /></h3>
    <asp:Literal ID="literal27" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionProfilePicture_Description%>" /></td>
    <td><input type="hidden" id="hdnProfilePictureState" runat="server" value="1" />
    <asp:CheckBox ID="chbImage" runat="server" AutoPostBack="true" OnCheckedChanged="UPforImageChecked_CheckedChanged" Text="<%$Resources:CysaVik,CreateViewPage_SectionProfilePicture_DisplayProfileCheck%>" /><br />
    <asp:Literal ID="literal28" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionProfilePicture_PictureSize%>" />
    <asp:TextBox ID="txtImageWidth" runat="server" Columns="5" />
    <asp:Literal ID="literal29" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionProfilePicture_ValueBetween%>" /><br />
    <asp:Literal ID="literal30" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionProfilePicture_AlignPicture%>" />
    <asp:DropDownList ID="ddlImageAllignment" runat="server">
        <asp:ListItem Value="None" Text="<%$Resources:CysaVik,Constants_String_None%>" />
        <asp:ListItem Value="Left" Text="<%$Resources:CysaVik,Enum_PictureAllignment_Left%>" />
        <asp:ListItem Value="Right" Text="<%$Resources:CysaVik,Enum_PictureAllignment_Right%>" />
    </asp:DropDownList>
    <asp:Literal ID="literal31" runat="server" /></td></tr>

<tr><td class="cc-oc-section"><h3><asp:Literal ID="literal32" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionAudience_Title%>" /></h3>
    <asp:Literal ID="literal33" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionAudience_Description%>" /></td>
    <td><asp:Literal ID="literal34" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionAudience_Heading%>" /><br />
    <asp:RadioButton ID="rbPersonalView" runat="server" GroupName="Audience" />
    <asp:Literal ID="literal35" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionAudience_RadioBtns_PersonView_Description1%>" />
    <asp:Literal ID="literal36" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionAudience_RadioBtns_PersonView_Description2%>" /><br />
    <asp:RadioButton ID="rbPublicView" runat="server" GroupName="Audience" />
    <asp:Literal ID="literal37" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionAudience_RadioBtns_PublicView_Description1%>" />
    <asp:Literal ID="literal38" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionAudience_RadioBtns_PublicView_Description2%>" /></td></tr>

<tr><td class="cc-oc-section"><h3><asp:Literal ID="literal41" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionUserProfile_Title%>" /></h3>
    <asp:Literal ID="literal39" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionUserProfile_Description%>" /></td>
    <td><input type="hidden" id="hdnPropertiesState" runat="server" value="1" />
    <input type="hidden" id="hdnSelectedColumns" runat="server" />
    <input type="hidden" id="hdnDisplayColumns" runat="server" />
    <table><tr>
    <td><asp:Label ID="labelSelectSource" runat="server" /><br /><asp:ListBox ID="listBoxDisplaySource" runat="server" Rows="10" SelectionMode="Multiple" /></td>
    <td><asp:Button ID="btnAddDisplayColumn" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_Add_Column_Text%>" /><br />
        <asp:Button ID="btnRemoveDisplayColumn" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_Remove_Column_Text%>" /></td>
    <td><asp:Label ID="labelSelectDestination" runat="server" /><br /><asp:ListBox ID="listBoxDisplayDestination" runat="server" Rows="10" SelectionMode="Multiple" /></td>
    <td><asp:Button ID="btnUp" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_Move_Column_Up%>" /><br />
        <asp:Button ID="btnDown" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_Move_Column_Down%>" /></td>
    </tr></table>
    <asp:Literal ID="literal40" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_mandatoryProperties_Description%>" /></td></tr>

<tr><td class="cc-oc-section"><h3><asp:Literal ID="literal42" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionPeopleExplorer_Heading%>" /></h3>
    <asp:Literal ID="literal43" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionPeopleExplorer_Description%>" /></td>
    <td><input type="hidden" id="hdnPeopleExplorerState" runat="server" value="1" />
    <asp:CheckBox ID="chkShowTreeView" runat="server" Visible="false" />
    <asp:CheckBox ID="chkShowDiagramView" runat="server" Visible="false" />
    <asp:RadioButton ID="rbPeopleExplorerYes" runat="server" GroupName="PeopleExplorer" Checked="true" Text="<%$Resources:CysaVik,CreateViewPage_SectionPeopleExplorer_Heading1%>" /><br />
    <asp:RadioButton ID="rbPeopleExplorerRootNode" runat="server" GroupName="PeopleExplorer" Text="<%$Resources:CysaVik,CreateViewPage_SectionPeopleExplorer_Heading2%>" />
    <SharePoint:PeopleEditor ID="peopleEditorTreeRootNode" runat="server" MultiSelect="false" SelectionSet="User" ValidatorEnabled="false" />
    <asp:TextBox ID="txtPeopleRootNode" runat="server" /><br />
    <asp:RadioButton ID="rbPeopleExplorerNo" runat="server" GroupName="PeopleExplorer" Text="<%$Resources:CysaVik,CreateViewPage_SectionPeopleExplorer_Heading3%>" /></td></tr>

<tr><td class="cc-oc-section"><h3><asp:Literal ID="literal44" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionShowMySiteLink_Heading%>" /></h3>
    <asp:Literal ID="literal45" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionShowMySiteLink_Description%>" /></td>
    <td><input type="hidden" id="hdnNameLinkState" runat="server" value="1" />
    <asp:CheckBox ID="chbShowMySiteLink" runat="server" Text="<%$Resources:CysaVik,CreateViewPage_SectionNameLinks_Heading%>" />
    <asp:RadioButtonList ID="rblApplicationLink" runat="server">
        <asp:ListItem Value="DataSource" Selected="True" Text="<%$Resources:CysaVik,CreateViewPage_UseDataSourceLink%>" />
        <asp:ListItem Value="Custom" Text="<%$Resources:CysaVik,CeateViewPage_UseCustomLink%>" />
    </asp:RadioButtonList>
    <a id="hLinkToUserProfile" runat="server" visible="false"></a>
    <span id="button" runat="server"></span></td></tr>
</table>
<div class="cc-oc-buttons">
    <asp:Button ID="btnBottomDelete" runat="server" Text="<%$Resources:CysaVik,Page_Button_Delete%>" OnClick="btnDelete_Click" />
    <asp:Button ID="btnBottomSubmit" runat="server" Text="<%$Resources:CysaVik,Page_Button_Ok%>" OnClick="btnSubmit_Click" />
    <asp:Button ID="btnBottomCancel" runat="server" Text="<%$Resources:CysaVik,Page_Button_Cancel%>" OnClick="btnCancel_Click" CausesValidation="false" />
</div>
</form>
</body>
</html>
