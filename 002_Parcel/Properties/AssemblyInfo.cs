using System.Runtime.CompilerServices;

// The tests drive the internal UPSWebServiceFunctions directly.
[assembly: InternalsVisibleTo("Tests")]
