<%@ WebHandler Language="C#" Class="BraleTo.SharePoint.CysaVik.Pages.ExportCsvViewsHandler, BraleTo.SharePoint.CysaVik" %>
