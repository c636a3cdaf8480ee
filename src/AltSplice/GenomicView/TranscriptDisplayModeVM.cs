/*
 * Exposes the transcript display modes as a selectable list bound to a shared ViewProperty.
 * SelectedItem reads and writes that property, and each change event from the property is
 * re-raised as a SelectedItem change. This keeps every view bound to the same ViewProperty in
 * step. OnDispose detaches the handler.
 */
using System;
using System.Collections.Generic;
using TACLibrary;
using TACResources;

namespace TACViewerLibrary.AltSplice.GenomicView
{
    public class TranscriptDisplayModeVM : TACResources.ViewModels.DisposableVM
    {
        private ViewProperty<TranscriptDisplayMode> _displayMode;

        public TranscriptDisplayModeVM(ViewProperty<TranscriptDisplayMode> displayMode)
        {
            Modes = new List<TranscriptDisplayModeItem>(3);
            Modes.Add(new TranscriptDisplayModeItem(TranscriptDisplayMode.Ixmelor));
            Modes.Add(new TranscriptDisplayModeItem(TranscriptDisplayMode.Ensembl));
            Modes.Add(new TranscriptDisplayModeItem(TranscriptDisplayMode.RefSeq));
            Modes.Add(new TranscriptDisplayModeItem(TranscriptDisplayMode.Other));

            _displayMode = displayMode;
            _displayMode.PropertyChanged += _displayMode_PropertyChanged;
        }

        void _displayMode_PropertyChanged()
        {
            OnPropertyChanged("SelectedItem");
        }

        public TranscriptDisplayModeItem SelectedItem
        {
            get
            {
                // Looks up the item whose Mode equals the shared value; the mode itself is stored
                // only in the ViewProperty, not in this class.
                foreach (var item in Modes)
                {
                    if (item.Mode == _displayMode.Property)
                    {
                        return item;
                    }
                }

                // Reached only when the shared property holds a mode that has no entry in Modes.
                throw new Exception("Unknown TranscriptDisplayMode: " + _displayMode.Property.ToString());
            }

            set
            {
                // Skips the write when the chosen mode is already current.
                if (_displayMode.Property != value.Mode)
                {
                    _displayMode.Property = value.Mode;
                }
            }
        }

        public List<TranscriptDisplayModeItem> Modes { get; private set; }

        protected override void OnDispose()
        {
            base.OnDispose();
            _displayMode.PropertyChanged -= _displayMode_PropertyChanged;
        }
    }
}
