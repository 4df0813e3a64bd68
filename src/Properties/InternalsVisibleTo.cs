using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("CyleTec.Tests")]
