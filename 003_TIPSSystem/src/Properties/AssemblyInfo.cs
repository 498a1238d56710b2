using System.Runtime.CompilerServices;

// The tests wait on what the controller holds.
[assembly: InternalsVisibleTo("Tests")]
