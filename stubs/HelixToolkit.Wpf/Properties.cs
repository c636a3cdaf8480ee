// Replacement for the outside library HelixToolkit.Wpf: the assembly's XAML namespace, written from
// the callers (src/AltSplice/Splicing3DLineGraph/Splicing3DLineGraphView.xaml).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]
