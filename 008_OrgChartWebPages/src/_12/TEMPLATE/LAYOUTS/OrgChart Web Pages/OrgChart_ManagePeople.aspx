<%@ Page Language="C#" AutoEventWireup="true" Inherits="OrgChart_WebPages.OrgChart_ManagePeople" EnableSessionState="True" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><SharePoint:EncodedLiteral ID="Title" runat="server" Text="Manage People" /></title>
    <SharePoint:CssLink ID="CssLink1" runat="server" />
</head>
<body>
    <form id="form1" runat="server">
        <h2><asp:Literal ID="literal55" runat="server" Text="Manage People" /></h2>
        <p><asp:Literal ID="literal2" runat="server" Text="Check the people to hide from the organization chart, then click OK." /></p>
        <div>
            <asp:Button ID="btnTopSubmit" runat="server" Text="OK" OnClick="btnTopSubmit_Click" />
            <asp:Button ID="btnTopCancel" runat="server" Text="Cancel" OnClick="btnTopCancel_Click" />
        </div>
        <asp:Table ID="MessageTable" runat="server" />
        <asp:GridView ID="gvPeople" runat="server" AutoGenerateColumns="false" AllowSorting="true" ShowFooter="true"
            OnSorting="gvPeople_Sorting" OnRowDataBound="gvPeople_RowDataBound">
            <Columns>
                <asp:BoundField DataField="AccountName" HeaderText="Account" />
                <asp:TemplateField HeaderText="Hide">
                    <ItemTemplate>
                        <asp:CheckBox ID="chkHideUser" runat="server" />
                        <input type="hidden" id="hdnHideUser" runat="server" />
                        <input type="hidden" id="hdnAccountName" runat="server" />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:BoundField HeaderText="Name" SortExpression="SortName" />
                <asp:BoundField DataField="Title" HeaderText="Title" SortExpression="SortTitle" />
                <asp:BoundField DataField="Department" HeaderText="Department" SortExpression="SortDepartment" />
                <asp:BoundField HeaderText="Reports To" SortExpression="SortReportsTo" />
            </Columns>
        </asp:GridView>
        <div>
            <asp:Button ID="btnBottomSubmit" runat="server" Text="OK" OnClick="btnTopSubmit_Click" />
            <asp:Button ID="btnBottomCancel" runat="server" Text="Cancel" OnClick="btnTopCancel_Click" />
        </div>
    </form>
</body>
</html>
