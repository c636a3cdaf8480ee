using System;
using System.Globalization;
using System.Linq;
using TACLibrary;
using TACResources.ViewModels;

namespace TACResources.Table
{
	/// <summary>
	/// One filter of a column: a value (<see cref="FilterString"/>) and an operator (<see cref="SelectedMode"/>).
	/// A column's valid filters pass a row when any of them passes it.
	/// </summary>
	public abstract class FilterVM : BaseVM
	{
		private string _filterString;
		private string _selectedMode;

		protected FilterVM(string filterString, string selectedMode)
		{
			_filterString = filterString;
			_selectedMode = selectedMode;
		}

		public string FilterString
		{
			get { return _filterString; }
			set { SetField(ref _filterString, value); OnPropertyChanged(nameof(IsValid)); }
		}

		public string SelectedMode
		{
			get { return _selectedMode; }
			set { SetField(ref _selectedMode, value); OnPropertyChanged(nameof(IsValid)); }
		}

		public abstract bool IsValid { get; }

		/// <summary>Whether a cell passes; <paramref name="hasValue"/> is false for a missing value.</summary>
		internal abstract bool Passes(bool hasValue, object value);
	}

	/// <summary>
	/// A filter of a numeric column: "&lt;", "&gt;" or "Equals" a number written in the EN culture.
	/// </summary>
	public class NumberFilterVM : FilterVM
	{
		internal static readonly string[] Modes = { "<", ">", "Equals" };

		public NumberFilterVM(string filterString = null, string selectedMode = "<")
			: base(filterString, selectedMode)
		{
		}

		public override bool IsValid
		{
			get { return Modes.Contains(SelectedMode) && Utils.ParseFloat_EN(FilterString).HasValue; }
		}

		internal override bool Passes(bool hasValue, object value)
		{
			if (!hasValue)
			{
				return false;
			}
			double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
			double limit = double.Parse(FilterString.Trim(), NumberStyles.Float, Utils.EnglishCulture);
			switch (SelectedMode)
			{
				case "<": return number < limit;
				case ">": return number > limit;
				default: return number == limit;
			}
		}
	}

	/// <summary>
	/// A filter of a text or yes/no column: "Equals" or "Contains" a text (ignoring case), or "In List",
	/// equal to one of the ';'-separated values. Yes/no values read "T" and "F".
	/// </summary>
	public class StringFilterVM : FilterVM
	{
		internal static readonly string[] Modes = { "Equals", "Contains", "In List" };

		public StringFilterVM(string filterString = null, string selectedMode = "Equals")
			: base(filterString, selectedMode)
		{
		}

		public override bool IsValid
		{
			get { return Modes.Contains(SelectedMode) && !string.IsNullOrEmpty(FilterString); }
		}

		/// <summary>A list filter matches one of several values; the summary shows its mode only.</summary>
		public bool IsListFilter()
		{
			return SelectedMode == "In List";
		}

		internal override bool Passes(bool hasValue, object value)
		{
			if (!hasValue)
			{
				return false;
			}
			string text = value is bool ? ((bool)value ? "T" : "F") : Convert.ToString(value, CultureInfo.InvariantCulture);
			switch (SelectedMode)
			{
				case "Contains":
					return text.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0;
				case "In List":
					return FilterString.Split(';').Any(s => string.Equals(text, s.Trim(), StringComparison.OrdinalIgnoreCase));
				default:
					return string.Equals(text, FilterString.Trim(), StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
