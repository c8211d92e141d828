<%@ Page Language="C#" %>
<%-- The host's page: it places the products' web parts, as a SharePoint web part page would.
     To add a part: add its Register directive here and the part inside the form (an ID is needed;
     ?ToolPaneView=2&WebPartID=<ID> shows its tool parts in the tool pane). --%>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="OrgChart" Namespace="OrgChart_Webpart" Assembly="OrgChart_Webpart" %>
<%@ Register TagPrefix="CysaVik" Namespace="BraleTo.SharePoint.CysaVik.WebParts" Assembly="BraleTo.SharePoint.CysaVik" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title><%= Microsoft.SharePoint.SPContext.Current.Web.Title %></title>
  <style>#farmState span { margin-right: 1em; }</style>
</head>
<body>
  <form id="aspnetForm" runat="server">
    <h1 id="siteTitle"><%= Microsoft.SharePoint.SPContext.Current.Web.Title %></h1>
    <p>Site <%= Microsoft.SharePoint.SPContext.Current.Site.Url %>, web <%= Microsoft.SharePoint.SPContext.Current.Web.Url %></p>
    <div id="webParts">
      <%-- web parts go here --%>
      <OrgChart:OrgChart ID="g_orgchart" runat="server" />
      <CysaVik:CysaVik ID="CysaVikChart" runat="server" />
      <CysaVik:SynchProfiles ID="CysaVikSynch" runat="server" />
    </div>
    <WebPartPages:ToolPane ID="ToolPane" runat="server" />
    <%-- what the products' features did on this site --%>
    <div id="farmState">
      <h2>Site collection</h2>
      <p>Active features:<% foreach (Microsoft.SharePoint.SPFeature f in Microsoft.SharePoint.SPContext.Current.Site.Features) { %> <span class="feature"><%= f.Definition.DisplayName %></span><% } %></p>
      <p>Lists:<% foreach (Microsoft.SharePoint.SPList l in Microsoft.SharePoint.SPContext.Current.Site.RootWeb.Lists) { %> <span class="list"><%= l.Title %></span><% } %></p>
      <p>App_GlobalResources:<% string resources = Server.MapPath("~/App_GlobalResources"); if (System.IO.Directory.Exists(resources)) foreach (string r in System.IO.Directory.GetFiles(resources, "*", System.IO.SearchOption.AllDirectories)) { %> <span class="resource"><%= r.Substring(resources.Length + 1) %></span><% } %></p>
    </div>
  </form>
</body>
</html>
