<%@ WebHandler Language="C#" Class="BraleTo.SharePoint.CysaVik.Pages.ExportViewsHandler, BraleTo.SharePoint.CysaVik" %>
