/*
 * Turns two shared ViewProperty objects, a p-value mode and a float cutoff, into bindable
 * properties: two booleans for the mode and a text form of the cutoff. The constructor subscribes
 * to both change events. Changes made elsewhere are raised again here as IsAnova/IsFdr or
 * PValueCutoffString notifications, and edits made here are written back into the same objects.
 * Text that fails to parse sets ErrorMessage and leaves the cutoff as it was. OnDispose removes
 * both subscriptions.
 */
using TACLibrary.Analysis;
using TACResources;
using TACResources.ViewModels;

namespace TACViewerLibrary.AltSplice
{
    /// <summary>
    /// This contains a strings used by XAML for
    /// PValueOption setting. This way the SpliceFactory
    /// control can be used in different setting.
    /// The controlling object should bind these
    /// properties to the same objects.
    /// </summary>
    public class PValueOptionVM : DisposableVM
    {

        private ViewProperty<PValueType> _pValueMode;
        private ViewProperty<float> _pValueCutoff;
        
        /// <summary>
        /// Holds the text as typed, which can differ from the cutoff's value while it fails to
        /// parse.
        /// </summary>
        private string _pValueCutoffString = "";

        /// <summary>
        /// True only while the PValueCutoffString setter writes a parsed value back, so the cutoff
        /// change handler ignores that echo.
        /// </summary>
        private bool _suppressPropertyChangedEvent = false;

        public PValueOptionVM(ViewProperty<PValueType> pValueMode, ViewProperty<float> pValueCutoff)
        {
            _pValueMode = pValueMode;
            _pValueMode.PropertyChanged += PValueMode_PropertyChanged;

            _pValueCutoff = pValueCutoff;
            _pValueCutoff.PropertyChanged += PValueCutoff_PropertyChanged;
            // The text starts as the cutoff's current value so the field is filled before any
            // edit.
            _pValueCutoffString = _pValueCutoff.Property.ToString();            
        }

        /// <summary>
        /// Both booleans come from one mode value, so a single mode change can flip both of them.
        /// </summary>
        private void PValueMode_PropertyChanged()
        {
            OnPropertyChanged("IsAnova");
            OnPropertyChanged("IsFdr");
        }

        public bool IsAnova
        {
            get 
            { 
                return _pValueMode.Property == PValueType.ANOVA; 
            }
            // Setting false is ignored: the mode changes only when the other option is set true,
            // which suits a pair of radio buttons bound to IsAnova and IsFdr.
            set 
            {
                if (value)
                {
                    _pValueMode.Property = PValueType.ANOVA;
                }
            }
        }

        public bool IsFdr
        {
            get
            {
                return _pValueMode.Property == PValueType.FDR;
            }
            set
            {
                if (value)
                {
                    _pValueMode.Property = PValueType.FDR;
                }
            }

        }

        /// <summary>
        /// A cutoff change from outside replaces the text with the float's own formatting.
        /// </summary>
        private void PValueCutoff_PropertyChanged()
        {            
            if(!_suppressPropertyChangedEvent)
            {
                _pValueCutoffString = _pValueCutoff.Property.ToString();
                OnPropertyChanged("PValueCutoffString");
            }
        }

        public string PValueCutoffString
        {
            get
            {
                return _pValueCutoffString;
            }
            set
            {
                // Equal text returns early, which also skips parsing and leaves ErrorMessage
                // unchanged.
                if (_pValueCutoffString == value)
                {
                    return;
                }
                // The text is stored before parsing, so an entry such as "0.0x" stays visible with
                // the error while the cutoff keeps its previous value.
                _pValueCutoffString = value;

                float pValueCutoff;
                if (!float.TryParse(_pValueCutoffString, out pValueCutoff))
                {
                    ErrorMessage = "Please enter a valid number.";
                    return;
                }
                // The flag stops the change handler from overwriting the typed text, for example
                // turning "0.050" into "0.05", if the notification arrives during this assignment.
                _suppressPropertyChangedEvent = true;
                _pValueCutoff.Property = pValueCutoff;
                _suppressPropertyChangedEvent = false;
                // The error is cleared only after a successful parse and write.
                ErrorMessage = null;
            }

        }
        
        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set 
            {
                if (_errorMessage == value)
                {
                    return;
                }
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Unsubscribing stops the shared properties from holding and notifying this instance, and
        /// the null checks let a second call run without failing.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (_pValueMode != null) 
            {
                _pValueMode.PropertyChanged -= PValueMode_PropertyChanged;
            }
            _pValueMode = null;
            if (_pValueCutoff != null)
            {
                _pValueCutoff.PropertyChanged -= PValueCutoff_PropertyChanged;
            }
            _pValueCutoff = null;                        
        }
    }
}
