// Stand-in for the SPSite members the installer and the feature receivers use (see Farm.cs for the site itself).
namespace Microsoft.SharePoint
{
    public partial class SPSite
    {
        public bool AllowUnsafeUpdates { get; set; }

        public string HostName { get { return new System.Uri(Url).Host; } }
    }
}
