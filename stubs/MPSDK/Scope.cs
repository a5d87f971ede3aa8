// Stand-in for the instrument SDK MPSDK (MPSDK.Scope, MPSDK.Scope.Burst, MPSDK.Scope.MeasurementResult): the RF burst
// capture of the virtual coupler and the measures of the reader waveform it captures.
using System;
using System.Collections.Generic;
using System.Windows;
using MPSDK.Coupler.CouplerType;
using MPSDK.MPCom.Enumeration;
using MPSDK.MPCom.Enumeration.ContactLess;
using MPSDK.Scope.MeasurementResult;

namespace MPSDK.Scope
{
    /// <summary>
    /// A burst capture: Delay (ns) from the trigger to the capture start, negative to start before it; Count samples
    /// (0: the whole burst).
    /// </summary>
    public class CMeasureClConfig
    {
        private int _delay;
        private int _count;
        private ERfMeasureTrigger _rfTrigger;

        public int Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        public ERfMeasureTrigger RfTrigger
        {
            get { return _rfTrigger; }
            set { _rfTrigger = value; }
        }
    }

    /// <summary>
    /// Arms (Enabled) or disarms a burst capture.
    /// </summary>
    public class CBurstClConfig
    {
        private bool _enabled;
        private CMeasureClConfig _globalConfig;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public CMeasureClConfig GlobalConfig
        {
            get { return _globalConfig; }
            set { _globalConfig = value; }
        }
    }
}

namespace MPSDK.Scope.Burst
{
    /// <summary>
    /// Input ranges of the burst capture; the value is the peak voltage in millivolts.
    /// </summary>
    public enum EVoltRange
    {
        EVoltRange_05 = 5000
    }

    /// <summary>
    /// The coupler's capture of the reader frame that its simulator plays.
    /// </summary>
    public class TCL3BurstClMeasure
    {
        private readonly CouplerContactless _coupler;

        internal TCL3BurstClMeasure(CouplerContactless coupler)
        {
            _coupler = coupler;
        }

        /// <summary>
        /// Samples beyond the range are clipped.
        /// </summary>
        public void SelectRange(EVoltRange range)
        {
            _coupler.FrontEnd.RangePeak = (int)range / 1000.0;
        }

        /// <summary>
        /// Arms the capture: the next frame the simulator plays is recorded.
        /// </summary>
        public void StartRfBurstMeasure(CBurstClConfig config)
        {
            _coupler.FrontEnd.Arm(config);
        }

        /// <summary>
        /// Writes the recorded reader waveform to fileName (acquisition file) and measures its first pause: type A
        /// low data rate timings for a type A card at 106 kbit/s, else the ASK edge measures.
        /// </summary>
        /// <param name="pcdWaveform">True: the reader's waveform, the only one the virtual coupler captures.</param>
        public AnalogueMeasurementResult PerformAnalogueMeasurement(EAdvancedAnalogMeasurement measurement, EClCardType cardType, EClDataRateRx dataRate, bool pcdWaveform, string fileName)
        {
            if (!pcdWaveform)
            {
                throw new NotSupportedException("Only the reader's waveform is captured");
            }
            List<Point> samples = _coupler.FrontEnd.Capture(0);
            if (!string.IsNullOrEmpty(fileName))
            {
                RfFrontEnd.WriteMpat(fileName, samples);
            }
            bool typeALow = RfFrontEnd.IsTypeA(cardType) && dataRate == EClDataRateRx.DR_ASK_106;
            return new AnalogueMeasurementResult { PcdWaveform = RfFrontEnd.Measure(samples, typeALow) };
        }
    }
}

namespace MPSDK.Scope.MeasurementResult
{
    /// <summary>
    /// The result of an analogue measurement.
    /// </summary>
    public class AnalogueMeasurementResult
    {
        private PcdWaveformMeasurement _pcdWaveform;

        /// <summary>
        /// The measures of the reader's waveform: PcdWaveformTypeALowDataRate or PcdWaveformTypeB.
        /// </summary>
        public PcdWaveformMeasurement PcdWaveform
        {
            get { return _pcdWaveform; }
            set { _pcdWaveform = value; }
        }
    }

    /// <summary>
    /// Measures of a reader's waveform.
    /// </summary>
    public abstract class PcdWaveformMeasurement
    {
    }

    /// <summary>
    /// Type A 106 kbit/s pause: T1 (90 % fall to 5 % rise), T2 (below 5 %), T3 (5 % to 90 % rise), T4 (5 % to 60 %
    /// rise), in ns; overshoot after the rise in % of the field.
    /// </summary>
    public class PcdWaveformTypeALowDataRate : PcdWaveformMeasurement
    {
        private int _t1;
        private int _t2;
        private int _t3;
        private int _t4;
        private double _overshoot;

        public int T1
        {
            get { return _t1; }
            set { _t1 = value; }
        }

        public int T2
        {
            get { return _t2; }
            set { _t2 = value; }
        }

        public int T3
        {
            get { return _t3; }
            set { _t3 = value; }
        }

        public int T4
        {
            get { return _t4; }
            set { _t4 = value; }
        }

        public double Overshoot
        {
            get { return _overshoot; }
            set { _overshoot = value; }
        }
    }

    /// <summary>
    /// ASK edge: Tf and Tr (90 % to 10 % of the modulation and back) in ns; M the modulation index in %; undershoot and
    /// overshoot in % of the modulation.
    /// </summary>
    public class PcdWaveformTypeB : PcdWaveformMeasurement
    {
        private int _tf;
        private int _tr;
        private double _m;
        private double _undershoot;
        private double _overshoot;

        public int Tf
        {
            get { return _tf; }
            set { _tf = value; }
        }

        public int Tr
        {
            get { return _tr; }
            set { _tr = value; }
        }

        public double M
        {
            get { return _m; }
            set { _m = value; }
        }

        public double Undershoot
        {
            get { return _undershoot; }
            set { _undershoot = value; }
        }

        public double Overshoot
        {
            get { return _overshoot; }
            set { _overshoot = value; }
        }
    }
}
