<%@ WebHandler Language="C#" Class="OrgChart_WebPages.ExportViewsHandler" %>
