using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TACResources.Table;

namespace TACResources
{
	/// <summary>
	/// Shared colours, brushes and pens, colour helpers (also as extension methods), keyboard state,
	/// clipboard and small collection helpers.
	/// </summary>
	public static class ResourceUtils
	{
		#region Colours, brushes and pens

		/// <summary>Blue of the low end of the alternative-splicing signal scale.</summary>
		public static readonly Color ALT_SPLICE_SIGNAL_BLUE = Color.FromRgb(0x1E, 0x5A, 0xC8);
		public static readonly Color UpRegulatedColor = Colors.Red;
		public static readonly Color DownRegulatedColor = Colors.Green;
		public static readonly Brush UpRegulatedBrush = ToBrush(UpRegulatedColor);
		public static readonly Brush DownRegulatedBrush = ToBrush(DownRegulatedColor);
		public static readonly Pen BlackPen = CreatePen(Colors.Black);
		public static readonly Pen GrayPen = CreatePen(Colors.Gray);
		public static readonly Pen LightGrayPen = CreatePen(Colors.LightGray);

		/// <summary>Series colours, in the order IndexToColor2 hands them out.</summary>
		private static readonly Color[] Palette2 =
		{
			Color.FromRgb(0x1F, 0x77, 0xB4), Color.FromRgb(0xFF, 0x7F, 0x0E), Color.FromRgb(0x2C, 0xA0, 0x2C),
			Color.FromRgb(0xD6, 0x27, 0x28), Color.FromRgb(0x94, 0x67, 0xBD), Color.FromRgb(0x8C, 0x56, 0x4B),
			Color.FromRgb(0xE3, 0x77, 0xC2), Color.FromRgb(0x7F, 0x7F, 0x7F), Color.FromRgb(0xBC, 0xBD, 0x22),
			Color.FromRgb(0x17, 0xBE, 0xCF)
		};

		/// <summary>Colours a user can pick from: the series colours and the plain ones.</summary>
		public static Color[] SupportedColors
		{
			get { return Palette2.Concat(new[] { Colors.Red, Colors.Green, Colors.Blue, Colors.Yellow, Colors.Black }).ToArray(); }
		}

		/// <summary>Series colour of an index; the palette repeats for large indexes.</summary>
		public static Color IndexToColor2(int index)
		{
			return Palette2[Math.Abs(index) % Palette2.Length];
		}

		public static Brush IndexToBrush2(int index)
		{
			return ToBrush(IndexToColor2(index));
		}

		/// <summary>The colour with the given opacity (0 to 1).</summary>
		public static Color GetAlphaColor(this Color color, double alpha)
		{
			return Color.FromArgb((byte)Math.Round(255 * alpha), color.R, color.G, color.B);
		}

		/// <summary>The opaque colour the colour shows with the given opacity over white.</summary>
		public static Color GetAlphaBlendedColor(this Color color, double alpha)
		{
			Func<byte, byte> blend = c => (byte)Math.Round(c * alpha + 255 * (1 - alpha));
			return Color.FromRgb(blend(color.R), blend(color.G), blend(color.B));
		}

		/// <summary>A frozen brush of the colour.</summary>
		public static Brush ToBrush(this Color color)
		{
			SolidColorBrush brush = new SolidColorBrush(color);
			brush.Freeze();
			return brush;
		}

		public static System.Drawing.Color ToDrawingColor(this Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		private static Pen CreatePen(Color color)
		{
			Pen pen = new Pen(ToBrush(color), 1);
			pen.Freeze();
			return pen;
		}

		#endregion

		#region Keyboard, clipboard, collections

		public static bool IsControlPressed
		{
			get { return (Keyboard.Modifiers & ModifierKeys.Control) != 0; }
		}

		public static bool IsShiftPressed
		{
			get { return (Keyboard.Modifiers & ModifierKeys.Shift) != 0; }
		}

		/// <summary>
		/// Puts the text on the clipboard; with keepAfterExit it stays there after the program ends.
		/// </summary>
		public static void SetClipboardText(string text, bool keepAfterExit)
		{
			Clipboard.SetDataObject(text ?? string.Empty, keepAfterExit);
		}

		/// <summary>
		/// Removes the items one by one from the end, so listeners see each removal (Clear only reports a reset).
		/// </summary>
		public static void ClearObservableCollection<T>(ObservableCollection<T> collection)
		{
			for (int i = collection.Count - 1; i >= 0; i--)
				collection.RemoveAt(i);
		}

		/// <summary>
		/// The row's value, or defaultValue when the row has none.
		/// </summary>
		public static T GetValue<T>(IValueRetriever<T> retriever, IRow row, T defaultValue)
		{
			T value;
			return retriever.TryGetValue(row, out value) ? value : defaultValue;
		}

		public static IEnumerable<T> ToEnumerable<T>(this T item)
		{
			yield return item;
		}

		#endregion
	}
}
