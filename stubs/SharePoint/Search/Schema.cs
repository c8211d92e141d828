// Stand-in for the MOSS 2007 search administration object model (Microsoft.Office.Server.Search.Administration):
// the search context of a site and its schema's managed properties (those of the People scope,
// see PeopleIndex).
namespace Microsoft.Office.Server.Search.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Office.Server.Search.Query;
    using Microsoft.SharePoint;

    public partial class SearchContext
    {
        private SearchContext() { }

        /// <summary>
        /// In this stub the site is only checked for null and every context is alike, unlike MOSS,
        /// where the site selects the shared services searched.
        /// </summary>
        public static SearchContext GetContext(SPSite site)
        {
            if (site == null) throw new ArgumentNullException("site");
            return new SearchContext();
        }
    }

    public partial class Schema
    {
        public Schema(SearchContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
        }

        public ManagedPropertyCollection AllManagedProperties
        {
            get { return new ManagedPropertyCollection(PeopleIndex.ManagedPropertyNames); }
        }
    }

    public partial class ManagedPropertyCollection
    {
        private readonly HashSet<string> names;

        internal ManagedPropertyCollection(IEnumerable<string> names)
        {
            this.names = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
        }

        public bool Contains(string name)
        {
            return name != null && names.Contains(name);
        }
    }
}
