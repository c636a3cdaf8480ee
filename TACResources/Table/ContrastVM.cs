using System;
using System.Collections.Generic;
using System.Linq;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACResources.ViewModels;

namespace TACResources.Table
{
	/// <summary>
	/// A contrast of the result as the tables and graphs show it.
	/// </summary>
	public class ContrastVM : BaseVM
	{
		protected readonly Contrast _contrast;

		public ContrastVM(Contrast contrast)
		{
			_contrast = contrast;
		}

		public int ContrastIndex
		{
			get { return _contrast.ContrastIndex; }
		}

		public string ContrastName
		{
			get { return _contrast.ContrastName; }
		}

		public ContrastType ContrastType
		{
			get { return _contrast.ContrastType; }
		}

		/// <summary>The comparison is shown reversed (group 2 against group 1).</summary>
		public bool Inverse
		{
			get { return _contrast.Inverse; }
		}

		public int SubGroupCount
		{
			get { return _contrast.SubGroupCount; }
		}

		public string GetSubGroupName(int index)
		{
			return _contrast.GetSubGroupName(index);
		}

		/// <summary>The sample_table row indices of a subgroup's samples.</summary>
		public int[] GetSubGroupIndices(int index)
		{
			return _contrast.GetSubGroupIndices(index);
		}

		/// <summary>The group shown first, after <see cref="Inverse"/>.</summary>
		public string Group1Name
		{
			get { return GetSubGroupName(Inverse ? 1 : 0); }
		}

		public string Group2Name
		{
			get { return GetSubGroupName(Inverse ? 0 : 1); }
		}

		public override string ToString()
		{
			return ContrastName;
		}
	}

	/// <summary>
	/// A factor contrast: all levels of a factor, compared with a chosen baseline level.
	/// </summary>
	public class FactorContrastVM : ContrastVM
	{
		private string _baseLine;
		private bool _inverseFactor;

		public FactorContrastVM(Contrast contrast)
			: base(contrast)
		{
			_baseLine = contrast.BaseLine;
			_inverseFactor = contrast.InverseFactor;
		}

		public event EventHandler BaseLineChanged;

		public event EventHandler InverseFactorChanged;

		/// <summary>The subgroup names, which the baseline is chosen from.</summary>
		public List<string> SubGroupNames
		{
			get { return Enumerable.Range(0, SubGroupCount).Select(GetSubGroupName).ToList(); }
		}

		/// <summary>The name of the baseline subgroup.</summary>
		public string BaseLine
		{
			get { return _baseLine; }
			set
			{
				// The baseline chooser's ComboBox writes null when its items change under it (another
				// factor contrast takes the same view); a factor always keeps a baseline.
				if (value != null && SetField(ref _baseLine, value))
				{
					BaseLineChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>The comparisons read "baseline vs level" instead of "level vs baseline".</summary>
		public bool InverseFactor
		{
			get { return _inverseFactor; }
			set
			{
				if (SetField(ref _inverseFactor, value))
				{
					InverseFactorChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}
	}

	/// <summary>
	/// The contrasts of a result and the one currently shown; the choice (and each factor's baseline) is
	/// kept in the settings.
	/// </summary>
	public class ContrastSelectionVM : DisposableVM
	{
		private const string CURRENT_CONTRAST_KEY = "CurrentContrastIndex";
		private readonly ViewerSetting _settings;
		private ContrastVM _currentContrast;

		public ContrastSelectionVM(IEnumerable<Contrast> contrasts, ViewerSetting settings)
		{
			_settings = settings;
			AllContrasts = contrasts.Select(CreateContrast).ToList();
			foreach (var factor in AllContrasts.OfType<FactorContrastVM>())
			{
				factor.BaseLine = settings.Get(GetBaseLineKey(factor), factor.BaseLine);
				factor.InverseFactor = settings.Get(GetInverseFactorKey(factor), factor.InverseFactor);
			}
			int index = settings.Get(CURRENT_CONTRAST_KEY, -1);
			_currentContrast = AllContrasts.FirstOrDefault(c => c.ContrastIndex == index) ?? ComparisonContrasts.FirstOrDefault() ?? AllContrasts.FirstOrDefault();
		}

		/// <summary>Raised with the previous and the next contrast before the current contrast changes.</summary>
		public event Action<ContrastVM, ContrastVM> CurrentContrastChanging;

		/// <summary>Raised with the previous and the new contrast after the current contrast changed.</summary>
		public event Action<ContrastVM, ContrastVM> CurrentContrastChanged;

		public List<ContrastVM> AllContrasts { get; private set; }

		/// <summary>The contrasts that compare groups: not factor or all-condition contrasts, nor QC.</summary>
		public IEnumerable<ContrastVM> ComparisonContrasts
		{
			get
			{
				return AllContrasts.Where(c => !(c is FactorContrastVM) && c.ContrastType != ContrastType.QC);
			}
		}

		/// <summary>Set by the target mapping (to false); nothing reads it, as its combo box lists <see cref="ComparisonContrasts"/>.</summary>
		public bool HasFactorContrasts { get; set; }

		public ContrastVM CurrentContrast
		{
			get { return _currentContrast; }
			set
			{
				if (value == _currentContrast || value == null)
				{
					return;
				}
				var previous = _currentContrast;
				CurrentContrastChanging?.Invoke(previous, value);
				_currentContrast = value;
				OnPropertyChanged(nameof(CurrentContrast));
				CurrentContrastChanged?.Invoke(previous, value);
			}
		}

		public void Save()
		{
			if (_currentContrast != null)
			{
				_settings.Set(CURRENT_CONTRAST_KEY, _currentContrast.ContrastIndex);
			}
			foreach (var factor in AllContrasts.OfType<FactorContrastVM>())
			{
				_settings.Set(GetBaseLineKey(factor), factor.BaseLine);
				_settings.Set(GetInverseFactorKey(factor), factor.InverseFactor);
			}
		}

		private static ContrastVM CreateContrast(Contrast contrast)
		{
			return contrast.ContrastType == ContrastType.Factor || contrast.ContrastType == ContrastType.AllConditions
				? new FactorContrastVM(contrast)
				: new ContrastVM(contrast);
		}

		private static string GetBaseLineKey(ContrastVM contrast)
		{
			return "FactorBaseLine." + contrast.ContrastIndex;
		}

		private static string GetInverseFactorKey(ContrastVM contrast)
		{
			return "FactorInverse." + contrast.ContrastIndex;
		}

		protected override void OnDispose()
		{
			CurrentContrastChanging = null;
			CurrentContrastChanged = null;
			base.OnDispose();
		}
	}
}
