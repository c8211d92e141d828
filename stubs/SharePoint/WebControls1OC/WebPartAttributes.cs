// Stand-in for SharePoint's Microsoft.SharePoint.WebPartPages.FriendlyNameAttribute and
// ResourcesAttribute: the names the tool pane shows for a web part property (or an enum value),
// given as text or as resource ids the part's LoadResource turns into text.
namespace Microsoft.SharePoint.WebPartPages
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public sealed partial class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string friendlyName) { FriendlyName = friendlyName; }

        public string FriendlyName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed partial class ResourcesAttribute : Attribute
    {
        public ResourcesAttribute(string friendlyNameId, string categoryId, string descriptionId)
        {
            FriendlyNameId = friendlyNameId;
            CategoryId = categoryId;
            DescriptionId = descriptionId;
        }

        public string FriendlyNameId { get; private set; }

        public string CategoryId { get; private set; }

        public string DescriptionId { get; private set; }
    }
}
