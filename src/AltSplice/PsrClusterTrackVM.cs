/*
 * Holds the display state of one track in the genomic view: a label, an expressed flag, a value
 * and a colour, each raising a change notification through SetField. Whether the track is shown is
 * also stored in GenomicView.Settings under a key built from the group index. It is read once in
 * the constructor and written back on every real change.
 */
using System.Windows.Media;
using TACResources.ViewModels;
using TACViewerLibrary.AltSplice.GenomicView;

namespace TACViewerLibrary.AltSplice
{
	public class PsrClusterTrackVM : BaseVM
	{
		private string _label;
		private bool _isExpressed;
		private float _value;
		private Color _color;
		private bool _showTrack;

		public PsrClusterTrackVM(GenomicVM genomicView, int groupIndex, string groupName)
		{
			GenomicView = genomicView;
			GroupIndex = groupIndex;
			GroupName = groupName;
			// The field is set directly, with no notification, from the stored setting. It
			// defaults to false, and group index 3 reads "GenomicView_ShowTrack3".
			this._showTrack =
						GenomicView.Settings.Get<bool>("GenomicView_ShowTrack" + GroupIndex, false);
		}

		public GenomicVM GenomicView { get; private set; }

		public string GroupName { get; private set; }

		public int GroupIndex { get; private set; }

		public string Label
		{
			get { return _label; }
			set
			{
				SetField(ref _label, value, "Label");
			}
		}

		public bool IsExpressed
		{
			get { return _isExpressed; }
			set
			{
				SetField(ref _isExpressed, value, "IsExpressed");
			}
		}

		public float Value
		{
			get { return _value; }
			set { SetField(ref _value, value, "Value"); }
		}

		public Color Color
		{
			get { return _color; }
			set { SetField(ref _color, value, "Color"); }
		}

		public bool ShowTrack
		{
			get { return _showTrack; }
			set
			{
				// An unchanged value returns early, so setting the same value neither raises
				// ShowTrack nor writes the setting again.
				if (_showTrack == value)
					return;
				_showTrack = value;
				OnPropertyChanged("ShowTrack");
				GenomicView.Settings.Set("GenomicView_ShowTrack" + GroupIndex, _showTrack);
			}
		}
	}
}
