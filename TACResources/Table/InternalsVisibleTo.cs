using System.Runtime.CompilerServices;

// The tests reach the table's filter, sort and view rules, which stay clear of WPF.
[assembly: InternalsVisibleTo("TACViewer.Tests")]
