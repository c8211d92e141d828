<%@ WebService Language="C#" Class="BraleTo.SharePoint.CysaVik.Service.CysaVikData, BraleTo.SharePoint.CysaVik" %>
