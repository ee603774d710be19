using System.Runtime.CompilerServices;

// The query helpers of ServiceExtensionHelpers are internal; the tests call them directly.
[assembly: InternalsVisibleTo("ProtectorNet.Tests")]
