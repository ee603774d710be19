using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ProtectorSystemMonitor.Tests")]
