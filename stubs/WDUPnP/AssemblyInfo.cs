// Stands in for the device maker's WDUPnP library (WDUPnP.dll), which cannot be had.
// The version is what WDUPnPDiscoveryEngine.GetVersion reads from the file.
using System.Reflection;

[assembly: AssemblyTitle("WDUPnP")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
