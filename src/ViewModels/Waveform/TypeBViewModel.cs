/*
 * Shows the Type B waveform results as pairs of expected and measured values for Tf, Tr, M,
 * undershoot and overshoot. The constructor creates a TypeBView and passes it to the base class,
 * which binds it to this instance. The constructor also turns the transmit data rate into the
 * receive rate with the same name. SetResult takes a PcdWaveformTypeB and fills either the
 * expected set or the measured set. ClearResults resets the measured values, and the expected ones
 * too unless told otherwise.
 */
using System;
using MPSDK.MPCom.Enumeration.ContactLess;
using MPSDK.Scope.MeasurementResult;
using MPSDK.SignalGeneration;
using MPSimulator.Views.Waveform;

namespace MPSimulator.ViewModels.Waveform
{
    public class TypeBViewModel : WaveformResultViewModel
    {
        /// <summary>
        /// Expected values, filled by SetResult when isExpected is true.
        /// </summary>
        private int _tfExpected;
        private int _trExpected;
        private double _mExpected;
        private double _undershootExpected;
        private double _overshootExpected;

        /// <summary>
        /// Measured values, filled by SetResult when isExpected is false.
        /// </summary>
        private int _tfMeasured;
        private int _trMeasured;
        private double _mMeasured;
        private double _undershootMeasured;
        private double _overshootMeasured;

        /// <summary>
        /// The receive rate that matches the transmit rate given to the constructor.
        /// </summary>
        private EClDataRateRx _dataRate;
        public TypeBViewModel(EClDataRateTx dataRate) : base(new TypeBView())
        {
            // The conversion goes by name: the Tx value's name is parsed as an EClDataRateRx.
            // Enum.Parse throws ArgumentException if the Rx enumeration has no member with that
            // name.
            _dataRate = (EClDataRateRx)Enum.Parse(typeof(EClDataRateRx), dataRate.ToString());
        }


        public int TfExpected
        {
            get { return _tfExpected; }
            // These setters raise PropertyChanged on every assignment, even when the value is
            // unchanged, so each SetResult or ClearResults call refreshes all bound fields.
            set
            {
                _tfExpected = value;
                RaisePropertyChanged("TfExpected");
            }
        }

        public int TrExpected
        {
            get { return _trExpected; }
            set
            {
                _trExpected = value;
                RaisePropertyChanged("TrExpected");
            }
        }

        public double MExpected
        {
            get { return _mExpected; }
            set
            {
                _mExpected = value;
                RaisePropertyChanged("MExpected");
            }
        }

        public double UndershootExpected
        {
            get { return _undershootExpected; }
            set
            {
                _undershootExpected = value;
                RaisePropertyChanged("UndershootExpected");
            }
        }

        public double OvershootExpected
        {
            get { return _overshootExpected; }
            set
            {
                _overshootExpected = value;
                RaisePropertyChanged("OvershootExpected");
            }
        }

        public int TfMeasured
        {
            get { return _tfMeasured; }
            set
            {
                _tfMeasured = value;
                RaisePropertyChanged("TfMeasured");
            }
        }

        public int TrMeasured
        {
            get { return _trMeasured; }
            set
            {
                _trMeasured = value;
                RaisePropertyChanged("TrMeasured");
            }
        }

        public double MMeasured
        {
            get { return _mMeasured; }
            set
            {
                _mMeasured = value;
                RaisePropertyChanged("MMeasured");
            }
        }

        public double UndershootMeasured
        {
            get { return _undershootMeasured; }
            set
            {
                _undershootMeasured = value;
                RaisePropertyChanged("UndershootMeasured");
            }
        }

        public double OvershootMeasured
        {
            get { return _overshootMeasured; }
            set
            {
                _overshootMeasured = value;
                RaisePropertyChanged("OvershootMeasured");
            }
        }

        /// <summary>
        /// Fills the expected values, or the measured ones when isExpected is false.
        /// </summary>
        public override void SetResult(PcdWaveformMeasurement waveform, bool isExpected)
        {
            // A null waveform also fails this cast and leads to the ArgumentException below.
            PcdWaveformTypeB typeB = waveform as PcdWaveformTypeB;
            if (typeB == null)
            {
                throw new ArgumentException("Invalid waveform type captured (Type B expected)", "waveform");
            }

            // Only one of the two sets is written per call, so filling both the expected and the
            // measured columns takes two calls.
            if (isExpected)
            {
                TfExpected = typeB.Tf;
                TrExpected = typeB.Tr;
                MExpected = typeB.M;
                UndershootExpected = typeB.Undershoot;
                OvershootExpected = typeB.Overshoot;
            }
            else
            {
                TfMeasured = typeB.Tf;
                TrMeasured = typeB.Tr;
                MMeasured = typeB.M;
                UndershootMeasured = typeB.Undershoot;
                OvershootMeasured = typeB.Overshoot;
            }
        }

        /// <summary>
        /// This view model provides no parameters of its own; any call throws.
        /// </summary>
        public override WaveShapeParameters GetNewParameters()
        {
            throw new NotSupportedException();
        }

        public override EClCardType GetCardType()
        {
            // Always reports the same card type, whatever the data rate.
            return EClCardType.CLT_ISO14443_4B_ATQB;
        }

        public override EClDataRateRx GetDataRate()
        {
            return _dataRate;
        }

        public override void ClearResults(bool onlyGenerated)
        {
            // With onlyGenerated true the expected values survive, while the measured values and
            // WaveformParameters are always reset.
            if(!onlyGenerated)
            {
                TfExpected = 0;
                TrExpected = 0;
                MExpected = 0d;
                UndershootExpected = 0d;
                OvershootExpected = 0d;
            }

            TfMeasured = 0;
            TrMeasured = 0;
            MMeasured = 0d;
            UndershootMeasured = 0d;
            OvershootMeasured = 0d;
            WaveformParameters = null;
        }
    }
}
