// Replacement for the outside library Microsoft.Msagl.Drawing: Color, written from the callers
// (src/TargetMapping/NetworkView.xaml.cs).
namespace Microsoft.Msagl.Drawing
{
	/// <summary>
	/// An ARGB colour of the graph model.
	/// </summary>
	public struct Color
	{
		public Color(byte r, byte g, byte b)
			: this(255, r, g, b)
		{
		}

		private Color(byte a, byte r, byte g, byte b)
		{
			A = a;
			R = r;
			G = g;
			B = b;
		}

		public byte A { get; }
		public byte R { get; }
		public byte G { get; }
		public byte B { get; }

		public static Color Transparent { get { return new Color(0, 255, 255, 255); } }
		public static Color Silver { get { return new Color(192, 192, 192); } }
		public static Color Gray { get { return new Color(128, 128, 128); } }
		public static Color Black { get { return new Color(0, 0, 0); } }
		public static Color Gold { get { return new Color(255, 215, 0); } }
		public static Color Blue { get { return new Color(0, 0, 255); } }
	}
}
