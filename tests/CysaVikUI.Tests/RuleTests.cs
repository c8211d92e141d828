using System.Collections.Generic;
using BraleTo.SharePoint.CysaVik.Common;
using Xunit;

namespace CysaVikUI.Tests
{
    public class RuleTests
    {
        /// <summary>The warning-users setting is split the same way on first render and on expand.</summary>
        [Fact]
        public void ExcludedNamesAreTrimmedAndEmptiesDropped()
        {
            List<string> names = Utilities.ExcludeNameArray("CONTOSO\\ceo, CONTOSO\\cto,");

            Assert.Equal(new[] { "CONTOSO\\ceo", "CONTOSO\\cto" }, names);
        }

        /// <summary>Without the IE version in the registry the save-as-image item is left out, not an error.</summary>
        [Fact]
        public void NoInternetExplorerKeyMeansNoImageMenu()
        {
            Assert.False(RegistryOperations.IsRequiredIEVersion());
        }
    }
}
