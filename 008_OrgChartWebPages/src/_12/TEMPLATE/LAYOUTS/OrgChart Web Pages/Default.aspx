<%@ Page Language="C#" AutoEventWireup="true" Inherits="OrgChart_WebPages._Default" %>
<!DOCTYPE html>
<html>
<head><title>1OrgChart</title></head>
<body>
    <form id="form1" runat="server">
        <div>1OrgChart pages</div>
    </form>
</body>
</html>
