/*
 * Answers yes/no permission questions about the current user on the SharePoint web of the current
 * request. Most checks ask that web whether the user holds one base permission.
 */
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint;
using System.Web;
using Microsoft.SharePoint.WebControls;

namespace BraleTo.SharePoint.CysaVik
{
    internal static class UserPermissionVerifier
    {
        internal static bool IsAdministrator 
        { 
            get 
            { 
                // Uses the web admin flag rather than a base permission check, and reaches the web
                // through HttpContext.Current instead of SPContext.
                return (SPControl.GetContextWeb(HttpContext.Current).UserIsWebAdmin);
            } 
        }

        #region CheckPermission

        internal static bool CheckCreateListPermission()
        {
            return SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.ManageLists);
        }

        internal static bool CheckAddListItemPermission() 
        {
            return SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.AddListItems);
        }

        internal static bool CheckDeleteListItemPermission() 
        {
            return SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.DeleteListItems);
        }

        internal static bool CheckModifyItemPermission()
        {
            return SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.EditListItems);
        }

        internal static bool CheckViewItemPermission()
        {
            return SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.ViewListItems);
        }

        internal static bool CheckViewItemPermissionManagePeople()
        {
            // Asks for the same ViewListItems permission as CheckViewItemPermission, so the two
            // always agree.
            return SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.ViewListItems);
        }

        internal static bool CheckDeleteListPermission()
        {
            // Uses ManageLists, the same permission as CheckCreateListPermission.
            return SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.ManageLists);
        }

        #endregion CheckPermission
    }
} // end of namespace BraleTo.SharePoint.CysaVik
