// Stands in for the device maker's PingRest library (PingRest.dll), which cannot be had.
// The version is what PingRestDiscoveryEngine.GetVersion reads from the file.
using System.Reflection;

[assembly: AssemblyTitle("PingRest")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
