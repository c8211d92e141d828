// Stand-in for SharePoint's stsadm.exe, which the installers start by path. It runs the feature
// operations they pass against the farm of the SharePoint stand-in (the data file that
// SHAREPOINT_FARM_DATA names):
//   stsadm -o activatefeature   (-name NAME | -id GUID) [-url URL] [-force]
//   stsadm -o deactivatefeature (-name NAME | -id GUID) [-url URL] [-force]
// A site-scoped feature needs -url (a site collection); a farm-scoped one is activated on the
// farm. It exits 0 on success and 1, with the reason on standard error, on anything it can't do.
namespace Stsadm
{
    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                Dictionary<string, string> options = Parse(args);
                string operation = Get(options, "o");
                if (operation != "activatefeature" && operation != "deactivatefeature")
                {
                    throw new ArgumentException("Command line error. Unknown operation: " + operation);
                }
                SPFeatureDefinition definition = options.ContainsKey("id")
                    ? SPFeatureDefinition.Find(new Guid(Get(options, "id")))
                    : SPFeatureDefinition.Find(Get(options, "name"));
                if (definition == null)
                {
                    throw new ArgumentException("Feature '" + (options.ContainsKey("id") ? options["id"] : options["name"]) + "' is not installed in this farm.");
                }
                bool force = options.ContainsKey("force");
                SPFeatureCollection features;
                if (definition.Scope == SPFeatureScope.Farm)
                {
                    features = SPWebService.ContentService.Features;
                }
                else if (definition.Scope == SPFeatureScope.Site)
                {
                    features = new SPSite(Get(options, "url")).Features;
                }
                else
                {
                    throw new ArgumentException("Features of scope " + definition.Scope + " are not supported.");
                }
                if (operation == "activatefeature")
                {
                    features.Add(definition.Id, force);
                }
                else
                {
                    features.Remove(definition.Id, force);
                }
                Console.WriteLine("Operation completed successfully.");
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        private static Dictionary<string, string> Parse(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("-")) throw new ArgumentException("Command line error: " + args[i]);
                string name = args[i].Substring(1);
                options[name] = i + 1 < args.Length && !args[i + 1].StartsWith("-") ? args[++i] : "";
            }
            return options;
        }

        private static string Get(Dictionary<string, string> options, string name)
        {
            string value;
            if (!options.TryGetValue(name, out value) || value.Length == 0)
            {
                throw new ArgumentException("Command line error. Missing parameter: -" + name);
            }
            return value;
        }
    }
}
