[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CyleTec.Tests")]
