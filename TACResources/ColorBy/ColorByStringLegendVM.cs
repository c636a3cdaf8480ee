using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using TACResources.ViewModels;

namespace TACResources.ColorBy
{
	/// <summary>
	/// Legend of a text column used to colour items: each distinct value, in first-seen order,
	/// gets its own colour. Unknown values are grey.
	/// </summary>
	public class ColorByStringLegendVM : BaseVM
	{
		private readonly Dictionary<string, Brush> _brushes = new Dictionary<string, Brush>();

		public ColorByStringLegendVM(string title, IEnumerable<string> values)
		{
			Title = title;
			foreach (string value in values.Where(v => v != null).Distinct())
				_brushes.Add(value, ResourceUtils.IndexToBrush2(_brushes.Count));
		}

		public string Title { get; private set; }

		/// <summary>
		/// Each value (Key) with its brush (Value), in first-seen order.
		/// </summary>
		public IEnumerable<KeyValuePair<string, Brush>> Items
		{
			get { return _brushes; }
		}

		public Brush GetBrush(string value)
		{
			Brush brush;
			return value != null && _brushes.TryGetValue(value, out brush) ? brush : Brushes.Gray;
		}
	}
}
