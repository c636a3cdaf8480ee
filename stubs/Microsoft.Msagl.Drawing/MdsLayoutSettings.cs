// Replacement for the outside library Microsoft.Msagl.Drawing: MdsLayoutSettings under the older
// namespace the callers import (src/TargetMapping/NetworkView.xaml.cs); the served Msagl package
// keeps it in Microsoft.Msagl.Layout.MDS, and this is that class.
namespace Microsoft.Msagl.Mds
{
	/// <summary>
	/// Multidimensional-scaling layout (Exponent and the other settings of the Msagl package).
	/// </summary>
	public class MdsLayoutSettings : Microsoft.Msagl.Layout.MDS.MdsLayoutSettings
	{
	}
}
