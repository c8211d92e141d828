// Stand-in for SharePoint's Microsoft.SharePoint.WebPartPages.Communication namespace (web part
// connections). The products only import the namespace; this one event-argument type makes it exist.
namespace Microsoft.SharePoint.WebPartPages.Communication
{
    public partial class CellReadyEventArgs : System.EventArgs
    {
        public object Cell { get; set; }
    }
}
