#region Using

using System.Reflection;

#endregion

#region Assembly Attributes

[assembly: AssemblyTitle("1EventFeature")]
[assembly: AssemblyDescription("1EventFeature")]
[assembly: AssemblyProduct("1-EventFeature")]
[assembly: AssemblyCopyright("Copyright © 2011")]

// The assembly version has following format :
//
// Major.Minor.Build.Revision
//
// You can specify all values by your own or you can build default the Revision and Assembly Revision Numbers
// by using the '*' as shown below:
[assembly: AssemblyVersion("1.0.0.0")]

#endregion
