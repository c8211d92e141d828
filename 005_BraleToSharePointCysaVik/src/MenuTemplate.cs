/*
 * Declares a toolbar menu button type that adds nothing to its SharePoint base.
 */
using Microsoft.SharePoint.WebControls;

namespace BraleTo.SharePoint.CysaVik
{
    public class MenuTemplate : ToolBarMenuButton
    {

    }
}
