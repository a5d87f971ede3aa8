/*
 * Wraps a ScenarioTimingsReader held in _model and exposes its timing fields as bindable
 * properties. Each field is paired with Min and Max getters that return the constants below.
 * EmulateCard is the one value kept in this view model rather than in the model. Setters write
 * through to the model and raise PropertyChanged only when the value changes. InitTiming loads
 * from a reader model, UpdateValue copies from another instance, and GetTimingsReader returns the
 * model's Clone. SofLow, SofHigh, Egt and Eof store an incoming 1 as 2.
 */
using GalaSoft.MvvmLight;
using MPReplay.Business;

namespace MPSimulator.ViewModels
{
    /// <summary>
    /// Simulator timing view model.
    /// </summary>
    public class SimulatorTimmingViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// These bounds are only exposed through the Min and Max getters; the setters never compare
        /// a value with them.
        /// </summary>
        private const long MinFwtus = 0;
        private const long MaxFwtus = 1000000000;
        private const long MinFdtns = 0;
        private const long MaxFdtns = 1000000000;

        private const int MinSofLowClw = 0;
        private const int MaxSofLowClw = 50000;

        private const int MinSofHighClw = 0;
        private const int MaxSofHighClw = 50000;

        private const int MinEgtClw = 0;
        private const int MaxEgtClw = 50000;

        private const int MinEofClw = 0;
        private const int MaxEofClw = 50000;

        private const int MinGuardTimeus = 0;
        private const int MaxGuardTimeus = 50000;

 
        #endregion

        #region Properties
        /// <summary>
        /// Held locally and not in _model, so neither InitTiming, UpdateValue nor GetTimingsReader
        /// carries it.
        /// </summary>
        private bool _emulateCard;
        /// <summary>
        /// Backing store for every timing property except EmulateCard; the getters read from it
        /// directly.
        /// </summary>
        private ScenarioTimingsReader _model;
        public bool EmulateCard
        {
            get
            {
                return _emulateCard;
            }

            set
            {
                if (value == _emulateCard)
                {
                    return;
                }

                _emulateCard = value;
                RaisePropertyChanged("EmulateCard");
            }
        }

        public long MinFwt
        {
            get { return MinFwtus; }
        }

        public long Fwt
        {
            get
            {
                // Fwt appears only in this reader-side view model; the card-side view model has no
                // counterpart.
                return _model.Fwt;
            }

            set
            {
                if (value == _model.Fwt)
                {
                    return;
                }

                _model.Fwt = value;
                RaisePropertyChanged("Fwt");
            }
        }

        public long MaxFwt
        {
            get { return MaxFwtus; }
        }

        public long MinFdt
        {
            get { return MinFdtns; }
        }

        public long Fdt
        {
            get
            {
                // Fdt is backed by the model's FdtPcd field.
                return _model.FdtPcd;
            }

            set
            {
                if (value == _model.FdtPcd)
                {
                    return;
                }

                _model.FdtPcd = value;
                RaisePropertyChanged("Fdt");
            }
        }

        public long MaxFdt
        {
            get { return MaxFdtns; }
        }

        public long MinSofLow
        {
            get { return MinSofLowClw; }
        }

        public int SofLow
        {
            get
            {
                return _model.SofLow;
            }

            set
            {
                if (value == _model.SofLow)
                {
                    return;
                }

                // Setting 1 stores 2, so the getter afterwards returns 2; 0 and every other value
                // pass through unchanged. Setting 1 again still rewrites 2 and raises, because 1
                // never equals the stored 2.
                if (value == 1)
                {
                    _model.SofLow = value + 1; // NOTE: When setting to 1, the DTR will receive 0, when setting to 2 (+1), DTR is set to 1

                }
                else
                {
                    _model.SofLow = value;

                }
                RaisePropertyChanged("SofLow");
            }
        }

        public long MaxSofLow
        {
            get { return MaxSofLowClw; }
        }

        public long MinSofHigh
        {
            get { return MinSofHighClw; }
        }

        public int SofHigh
        {
            get
            {
                return _model.SofHigh;
            }

            set
            {
                if (value == _model.SofHigh)
                {
                    return;
                }

                // Same 1-to-2 mapping as SofLow.
                if (value == 1)
                {
                    _model.SofHigh = value + 1; // NOTE: When setting to 1, the DTR will receive 0, when setting to 2 (+1), DTR is set to 1
                }
                else
                {
                    _model.SofHigh = value;
                }
                RaisePropertyChanged("SofHigh");
            }
        }

        public long MaxSofHigh
        {
            get { return MaxSofHighClw; }
        }

        public long MinEgt
        {
            get { return MinEgtClw; }
        }

        public int Egt
        {
            get
            {
                return _model.Egt;
            }

            set
            {
                if (value == _model.Egt)
                {
                    return;
                }

                // Same 1-to-2 mapping as SofLow.
                if (value == 1)
                {
                    _model.Egt = value + 1; // NOTE: When setting to 1, the DTR will receive 0, when setting to 2 (+1), DTR is set to 1

                }
                else
                {
                    _model.Egt = value;
                }
                RaisePropertyChanged("Egt");
            }
        }

        public long MaxEgt
        {
            get { return MaxEgtClw; }
        }

        public long MinEof
        {
            get { return MinEofClw; }
        }

        public int Eof
        {
            get
            {
                return _model.Eof;
            }

            set
            {
                if (value == _model.Eof)
                {
                    return;
                }

                // Same 1-to-2 mapping as SofLow.
                if (value == 1)
                {
                    _model.Eof = value + 1; // NOTE: When setting to 1, the DTR will receive 0, when setting to 2 (+1), DTR is set to 1
                }
                else
                {
                    _model.Eof = value;
                }
                RaisePropertyChanged("Eof");
            }
        }

        public long MaxEof
        {
            get { return MaxEofClw; }
        }

        public long MinGuardTime
        {
            get { return MinGuardTimeus; }
        }

        public int GuardTime
        {
            get
            {
                // GuardTime is written as given, with no 1-to-2 mapping.
                return _model.GuardTime;
            }

            set
            {
                if (value == _model.GuardTime)
                {
                    return;
                }

                _model.GuardTime = value;
                RaisePropertyChanged("GuardTime");
            }
        }

        public long MaxGuardTime
        {
            get { return MaxGuardTimeus; }
        }

        /// <summary>
        /// Returns what the model's Clone produces rather than the _model field this view model
        /// keeps editing.
        /// </summary>
        public ScenarioTimingsReader GetTimingsReader()
        {
            return _model.Clone();
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Copies each timing through the setters, so only changed fields raise. EmulateCard is not
        /// copied from clone.
        /// </summary>
        public void UpdateValue(SimulatorTimmingViewModel clone)
        {
            Fwt = clone.Fwt;
            Fdt = clone.Fdt;
            SofLow = clone.SofLow;
            SofHigh = clone.SofHigh;
            Egt = clone.Egt;
            Eof = clone.Eof;
            GuardTime = clone.GuardTime;

        }
        /// <summary>
        /// Values pass through the setters, so any 1 in modelReader for SofLow, SofHigh, Egt or Eof
        /// lands in _model as 2.
        /// </summary>
        public void InitTiming(ScenarioTimingsReader modelReader)
        {
            Fwt = modelReader.Fwt;
            Fdt = modelReader.FdtPcd;
            SofLow = modelReader.SofLow;
            SofHigh = modelReader.SofHigh;
            Egt = modelReader.Egt;
            Eof = modelReader.Eof;
            GuardTime = modelReader.GuardTime;
            // Unchanged values made the setters return silently, so all seven properties are
            // raised again here to force bindings to refresh after a load.
            RaisePropertyChanged("Fwt");
            RaisePropertyChanged("Fdt");
            RaisePropertyChanged("SofLow");
            RaisePropertyChanged("SofHigh");
            RaisePropertyChanged("Egt");
            RaisePropertyChanged("Eof");
            RaisePropertyChanged("GuardTime");
        }
        /// <summary>
        /// Starts from a default reader model until InitTiming or UpdateValue fills it; EmulateCard
        /// starts false.
        /// </summary>
        public SimulatorTimmingViewModel()
        {
            _model = new ScenarioTimingsReader();
        }
        #endregion
    }
}
