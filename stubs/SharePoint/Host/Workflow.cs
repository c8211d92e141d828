// Stand-in for the namespace Microsoft.SharePoint.Workflow: 002's receivers import it and use
// nothing from it; a namespace exists in an assembly only through a type in it.
namespace Microsoft.SharePoint.Workflow
{
    public partial class SPWorkflowManager
    {
    }
}
