<%@ Page Language="C#" AutoEventWireup="true" EnableSessionState="True" ValidateRequest="false" Inherits="OrgChart_Webpart.OrgChart_CreateView, OrgChart_Webpart" %>
<html>
<head>
    <title>1OrgChart: Create or Modify View</title>
</head>
<body style="font-family: Verdana, sans-serif; font-size: 8pt">
    <form id="frmCreateView" runat="server">
        <h3>Create or Modify View</h3>
        <asp:Label ID="lblError" runat="server" ForeColor="Red" EnableViewState="false" />
        <table cellpadding="4" cellspacing="0" border="0">
            <tr><td>View name</td><td><asp:TextBox ID="txtViewName" runat="server" MaxLength="255" Width="250" /></td></tr>
            <tr><td>Default view</td><td><asp:CheckBox ID="chkDefaultView" runat="server" Text="Make this the default view" /></td></tr>
            <tr><td>Data source</td><td>
                <asp:RadioButtonList ID="rblDataSource" runat="server" AutoPostBack="true" RepeatDirection="Horizontal" OnSelectedIndexChanged="rblDataSource_SelectedIndexChanged">
                    <asp:ListItem Value="UserProfile" Text="User profiles" />
                    <asp:ListItem Value="List" Text="SharePoint list" />
                </asp:RadioButtonList></td></tr>
            <tr><td>Chart type</td><td>
                <asp:RadioButtonList ID="rblChartType" runat="server">
                    <asp:ListItem Value="ManagerHierarchy" Text="Organization (manager hierarchy)" Selected="True" />
                    <asp:ListItem Value="Department" Text="Department" />
                    <asp:ListItem Value="Employee" Text="Person" />
                </asp:RadioButtonList></td></tr>
            <tr><td>Department</td><td><asp:DropDownList ID="ddlDepartment" runat="server" /></td></tr>
            <tr><td>Person</td><td><asp:DropDownList ID="ddlEmployee" runat="server" /></td></tr>
            <tr><td>Tree depth</td><td><asp:TextBox ID="txtTreeDepth" runat="server" Text="2" Width="40" /></td></tr>
            <tr><td>Audience</td><td>
                <asp:RadioButtonList ID="rblAudience" runat="server" RepeatDirection="Horizontal">
                    <asp:ListItem Value="All" Text="Everyone" Selected="True" />
                    <asp:ListItem Value="MeOnly" Text="Only me" />
                </asp:RadioButtonList></td></tr>
            <tr><td>People card</td><td>
                <asp:CheckBox ID="chkOnlinePresence" runat="server" Text="Show online presence" /><br />
                <asp:CheckBox ID="chkShowMySiteImage" runat="server" Text="Show picture" Checked="true" />
                width <asp:TextBox ID="txtImageWidth" runat="server" Text="50" Width="40" /> px<br />
                <asp:CheckBox ID="chkShowMySiteLink" runat="server" Text="Link the name to My Site" Checked="true" /><br />
                <asp:RadioButtonList ID="rblImageAlignment" runat="server" RepeatDirection="Horizontal">
                    <asp:ListItem Value="Left" Text="Picture left" Selected="True" />
                    <asp:ListItem Value="Right" Text="Picture right" />
                </asp:RadioButtonList>
                <asp:CheckBox ID="chkPCWidthFixed" runat="server" Text="Fixed width" Checked="true" />
                <asp:TextBox ID="txtPCWidth" runat="server" Text="200" Width="40" />
                <asp:DropDownList ID="ddlPCWidthUnit" runat="server">
                    <asp:ListItem Value="Pixels" Text="px" Selected="True" />
                    <asp:ListItem Value="Centimeters" Text="cm" />
                    <asp:ListItem Value="Inches" Text="in" />
                    <asp:ListItem Value="Millimeters" Text="mm" />
                    <asp:ListItem Value="Points" Text="pt" />
                    <asp:ListItem Value="Picas" Text="pc" />
                </asp:DropDownList></td></tr>
            <tr><td valign="top">Fields</td><td><asp:CheckBoxList ID="cblFields" runat="server" RepeatColumns="3" /></td></tr>
        </table>
        <asp:Button ID="btnSave" runat="server" Text="OK" OnClick="btnSave_Click" />
        <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" OnClientClick="return confirm('Delete this view?');" />
        <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
    </form>
</body>
</html>
