// Stand-in for SharePoint's Microsoft.SharePoint.SPSecurity. The host runs every request under
// one process account, so elevated code simply runs.
namespace Microsoft.SharePoint
{
    public partial class SPSecurity
    {
        public delegate void CodeToRunElevated();

        private static bool catchAccessDenied = true;

        public static bool CatchAccessDeniedException
        {
            get { return catchAccessDenied; }
            set { catchAccessDenied = value; }
        }

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }
}
