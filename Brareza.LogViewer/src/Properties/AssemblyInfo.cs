using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Brareza.Tests")]
