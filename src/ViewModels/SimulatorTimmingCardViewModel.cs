/*
 * Wraps a ScenarioTimingsCard held in _model and exposes its timing fields as bindable properties.
 * Each field is paired with Min and Max getters that return the constants below. Setters write
 * straight through to the model and raise PropertyChanged only when the value differs. InitTiming
 * loads the fields from a ScenarioTimingsCard, and UpdateValue copies them from another instance
 * of this view model. GetTimingsCard hands the model's Clone result back out. SofLow, SofHigh, Egt
 * and Eof share one mapping: an incoming 1 is stored as 2.
 */
using GalaSoft.MvvmLight;
using MPReplay.Business;

namespace MPSimulator.ViewModels
{
    /// <summary>
    /// Simulator timing view model.
    /// </summary>
    public class SimulatorTimmingCardViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// These bounds are only reported through the Min and Max getters; none of the setters
        /// below checks a value against them.
        /// </summary>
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

        private const int MinTR0Clw = 0;
        private const int MaxTR0Clw = 1000000000;

        private const int MinTR1Clw = 0;
        private const int MaxTR1Clw = 1000000000;
        #endregion

        #region Properties

        /// <summary>
        /// Every timing property reads and writes this instance directly; the view model keeps no
        /// copy of its own, so the getters always reflect the model.
        /// </summary>
        private ScenarioTimingsCard _model;
        public long MinFdt
        {
            get { return MinFdtns; }
        }

        public long Fdt
        {
            get
            {
                // Fdt is backed by the model's FdtPcd field; only the property name differs.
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

                // Trace: setting 1 stores 2, so the getter then returns 2. Setting 1 again
                // compares 1 with 2, stores 2 once more and raises again. Every other value, 0
                // included, is stored unchanged.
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

        public long MinTR0
        {
            get { return MinTR0Clw; }
        }

        /// <summary>
        /// TR0 and TR1 take the value as given, with no 1-to-2 mapping.
        /// </summary>
        public int TR0
        {
            get
            {
                return _model.TR0;
            }

            set
            {
                if (value == _model.TR0)
                {
                    return;
                }

                _model.TR0 = value;
                RaisePropertyChanged("TR0");
            }
        }

        public long MaxTR0
        {
            get { return MaxFdtns; }
        }

        public long MinTR1
        {
            get { return MinTR1Clw; }
        }

        public int TR1
        {
            get
            {
                return _model.TR1;
            }

            set
            {
                if (value == _model.TR1)
                {
                    return;
                }

                _model.TR1 = value;
                RaisePropertyChanged("TR1");
            }
        }

        public long MaxTR1
        {
            get { return MaxFdtns; }
        }

        /// <summary>
        /// Returns what the model's Clone produces, while this view model keeps its own _model for
        /// later edits.
        /// </summary>
        public ScenarioTimingsCard GetTimingsCard()
        {
            return _model.Clone();
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Copies through the setters, so only the fields that differ raise PropertyChanged. The
        /// source's getters already hold mapped values, so a source showing 2 stays 2 here.
        /// </summary>
        public void UpdateValue(SimulatorTimmingCardViewModel modelCard)
        {
            Fdt = modelCard.Fdt;
            SofLow = modelCard.SofLow;
            SofHigh = modelCard.SofHigh;
            Egt = modelCard.Egt;
            Eof = modelCard.Eof;
            TR0 = modelCard.TR0;
            TR1 = modelCard.TR1;
        }

        /// <summary>
        /// Going through the setters applies the 1-to-2 mapping to values read from the card. An
        /// SofLow of 1 in modelCard therefore ends up as 2 in _model.
        /// </summary>
        public void InitTiming(ScenarioTimingsCard modelCard)
        {
            Fdt = modelCard.FdtPcd;
            SofLow = modelCard.SofLow;
            SofHigh = modelCard.SofHigh;
            Egt = modelCard.Egt;
            Eof = modelCard.Eof;
            TR0 = modelCard.TR0;
            TR1 = modelCard.TR1;

            // The setters stay silent when a value is unchanged, so every property is raised again
            // here to make bindings refresh after a load whatever the previous values were.
            RaisePropertyChanged("Fdt");
            RaisePropertyChanged("SofLow");
            RaisePropertyChanged("SofHigh");
            RaisePropertyChanged("Egt");
            RaisePropertyChanged("Eof");
            RaisePropertyChanged("TR0");
            RaisePropertyChanged("TR1");
        }

        /// <summary>
        /// Starts from a fresh default model until InitTiming or UpdateValue fills it.
        /// </summary>
        public SimulatorTimmingCardViewModel()
        {
            _model = new ScenarioTimingsCard();
        }
        #endregion
    }
}
