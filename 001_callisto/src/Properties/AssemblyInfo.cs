using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Callisto")]
[assembly: AssemblyProduct("Callisto Ares Chat Server")]
[assembly: AssemblyVersion("2.0.30")]
[assembly: InternalsVisibleTo("Callisto.Tests")]
