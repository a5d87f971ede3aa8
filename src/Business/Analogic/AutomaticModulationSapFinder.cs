/*
 * Captures one RF burst from the coupler while the device sends a single pulse shaped by the given
 * falling and rising edges, then filters and amplitude-demodulates the capture and returns it from
 * the GetSignal override. The constructors fix a capture delay, in nanoseconds, that sets both
 * when the burst measurement starts and the Offset, in samples. GetSignal arms the measurement
 * before sending the pulse and powers off before downloading the capture.
 */
using MP300Modules;
using MP300Modules.Enums;
using MPSDK;
using MPSDK.Scope;
using MPSDK.SignalGeneration;
using SignalComponentModules.ModulationFinder.AutomaticModulationFinder;
using SignalProcessing.DemodulatorFunctions.ObjectModel;
using SignalProcessing.FilterFunctions;
using SignalProcessing.ObjectModel;
using SignalProcessing.Tools.ObjectModel;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MPSimulator.Business.Analogic
{
    /// <summary>
    /// Automatically finds the right modulation level for each modulation
    /// </summary>
    public class AutomaticModulationSapFinder : AutomaticModulationFinder
    {
        /// <summary>
        /// A fixed 400 ns expressed in seconds (4E-7); Offset adds it to the capture delay when
        /// locating the cut point.
        /// </summary>
        private decimal _triggerDelay = 400m / 1E+9m;
        /// <summary>
        /// Capture delay in nanoseconds, passed as the measurement's Delay and converted to seconds
        /// in Offset; set only in the constructors.
        /// </summary>
        private readonly int _captureDelay;

        /// <summary>
        /// Recreated on each GetSignal call around the stored coupler, then used to start the burst
        /// measure and download its samples.
        /// </summary>
        private Mp500AnalogMeasurement _mp500AnalogMeasurement;
        private ICoupler _coupler;


        public AutomaticModulationSapFinder(ICoupler coupler, int captureDelay, AutomaticModulationFinderParameters parameters)
            : base(parameters)
        {
            // Keeps the coupler so each GetSignal call can build a fresh measurement object on it.
            _coupler = coupler;
            _captureDelay = captureDelay;
        }

        /// <summary>
        /// Derives the capture delay from the modulation type: each of Amplitude, PhaseDeviation,
        /// Psk and Subcarrier gets -4000, and any other value throws ArgumentOutOfRangeException
        /// from the constructor.
        /// </summary>
        public AutomaticModulationSapFinder(ICoupler coupler, AutomaticModulationFinderParameters parameters)
           : base(parameters)
        {
            _coupler = coupler;

            switch (parameters.ModulationType)
            {
                case EModulationType.Amplitude:
                    _captureDelay = -4000;
                    break;
                case EModulationType.PhaseDeviation:
                    _captureDelay = -4000;
                    break;
                case EModulationType.Psk:
                    _captureDelay = -4000;
                    break;
                case EModulationType.Subcarrier:
                    _captureDelay = -4000;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }


        }

        /// <summary>
        /// Programs the waveform from the given edges and pause, arms a single RF burst capture,
        /// fires one pulse, then downloads, decimates and amplitude-demodulates the captured
        /// points. The returned signal's sampling rate is divided by the decimation level, which is
        /// 1 here, so it stays unchanged.
        /// </summary>
        public override Signal GetSignal(double pauseTime, List<int> fallingPoints, List<int> risingPoints)
        {
            Parameters.DevicesHandler.SetFieldStrengthThousand(Parameters.PowerFieldThousand);
            Parameters.DevicesHandler.SelectCardType();
            Parameters.DevicesHandler.SelectModulationGeneration(EModulationGenerationMode.TclV2);

            // The edges and pause describe the pulse shape, sampled at the class's SamplingRate.
            var signalToAnalyze = new WaveShapeReturn
            {
                FallingEdge = fallingPoints,
                RisingEdge = risingPoints,
                PauseTime = pauseTime,
                SignalSamplingRate = SamplingRate
            };

            Parameters.DevicesHandler.SetTCL2WaveformConditionNoField(signalToAnalyze);
            // Subcarrier captures take 10000 samples and every other type takes 2500; the same
            // count is passed to DownloadSignalFile.
            int captureCount = 2500;
            if (Parameters.ModulationType == EModulationType.Subcarrier)
                captureCount = 10000;
            _mp500AnalogMeasurement = new Mp500AnalogMeasurement(_coupler);
            // Armed before SendOnePulse, with an RF burst trigger, so the pulse sent next is the
            // one the capture waits for.
            _mp500AnalogMeasurement.StartRfBurstMeasure(new CBurstClConfig
            {
                Enabled = true,
                GlobalConfig =
                                                            new CMeasureClConfig
                                                            {
                                                                Count = captureCount,
                                                                Delay = _captureDelay,
                                                                RfTrigger = MPSDK.MPCom.Enumeration.ERfMeasureTrigger.ClRfBurst
                                                            }
            });

            Parameters.CommandsHandler.SendOnePulse(false);

            // The field is switched off, and the code pauses 50 ms before and after downloading
            // the capture.
            Parameters.DevicesHandler.PowerOff();
            Thread.Sleep(50);
            var signal = _mp500AnalogMeasurement.DownloadSignalFile(captureCount, string.Empty, true);
            Thread.Sleep(50);
            var transformation = GetAnalyzerTransformation();

            // Decimation runs first, then amplitude demodulation, both driven by the same
            // transformation built by GetAnalyzerTransformation.
            signal.Points = Decimation.DecimateSignal(signal.Points, transformation);
            signal.Points = SignalProcessing.DemodulatorFunctions.SignalDemodulation.AmplitudeDemodulate(signal.Points, transformation);
            signal.Characteristics.SamplingRate /= transformation.DecimationLevel;
            return signal;
        }

        /// <summary>
        /// Offset in sample
        /// </summary>
        protected sealed override int Offset
        {
            // Worked example: with the -4000 delay set by the constructor, 0 - (-4000 × 1E-9) +
            // 4E-7 = 4.4E-6 s. At a SamplingRate of 135600000 that is 596.64 samples, which the
            // int cast truncates toward zero to 596.
            get
            {
                //Offset is how many seconds is spend between the start of the acquisition and the falling edge (we want to cut before a falling edge)
                var toCutBeforeOffsetInSeconds = (0 - (_captureDelay * 1E-9m) + _triggerDelay);
                //convert offset into sample number
                return ((int)(toCutBeforeOffsetInSeconds * SamplingRate));
            }
            set
            {
                throw new Exception("Not implemented");
            }
        }




        #region Method adapted to be in library SignalProcessing but cannot be separated from the code with references to Mp500AnalogMeasurement
        /// <summary>
        /// Builds a fixed processing chain: no pre-decimation filters and a decimation level of 1,
        /// then two IIR filters before demodulation. Next comes an amplitude demodulator for a
        /// 13560000 Hz carrier sampled at 135600000 Hz, with a 23-tap symmetric FIR loop filter and
        /// automatic loop-gain adjustment. One FIR filter follows demodulation. The result matches
        /// WaveshapeGeneratorUtils.GetAnalyzerTransformation field for field.
        /// </summary>
        private SignalAnalyzerTransformation GetAnalyzerTransformation()
        {
            return new SignalAnalyzerTransformation
            {
                PreDecimationFilters = new List<AbstractFilter>()
                ,
                DecimationLevel = 1,
                PreDemodulationFilters =
                    new List<AbstractFilter>
                        {

                            new IIRFilterBase
                                {
                                    Order = 9,
                                    InputCoefficientList =
                                        {
                                            0.0004419,0.0015527,0.0067400,0.0079590,0.0029240,
0.0015180,0.0003740,0.0000780,0.0000060
                                        },
                                    OutputCoefficientList =
                                        {
                                            0.0267,0.1477,0.4234,0.0799,
1.0805,1.0805,0.0799,0.4234,0.1477,
0.0267
                                        }
                                },
                                new IIRFilterBase
                                {
                                    Order = 5,
                                    InputCoefficientList =
                                        {
                                            -0.0046025,0.0084901,    -0.0078452,0.0036309,-
0.0006733
                                        },
                                    OutputCoefficientList =
                                        {
                                            0.0008205,0.0041008,0.0081997,0.0081997,0.0041008,
0.0008205
                                        }
                                }
                        },
                DemodulatorParameters=new AmplitudeDemodulatorParameters
                {
                    CarrierFrequency = 13560000,
                    SamplingRate = 135600000,
                    LoopGain = 0.03,
                    OutputGain = 1.85,
                    LoopFilter = new FIRFilter
                                     {
                                         CoefficientList =
                                             new List<double> {
                                            0.0024,0.0057,0.01092,0.01822,0.02751,
0.0384,        0.05019,        0.06194,        0.07261,        0.08113,
0.08665,        0.08855,        0.08665,        0.08113,        0.07261,
0.06194,        0.05019,        0.0384,        0.02751,        0.01822,
0.01092,        0.0057,        0.0024
                                            },
                                         GainAdjustment = true
                                     },
                    OutputFilter = null,
                    Delay = 0,
                    AutoAdjustLoopGain = true,
                    DebugMode = false
                },               PostDemodulationFilters =
                    new List<AbstractFilter>
                        {
                            new FIRFilter
                                {
                                    // Ten equal taps form a ten-sample moving window over the
                                    // demodulated output.
                                    CoefficientList =
                                        new List<double>
                                            {
                                                1, 1, 1, 1, 1, 1, 1, 1, 1, 1
                                            },
                                    GainAdjustment = true,
                                    Delay = 18
                                },
                        },
                HistogramSensibility = 0.0005,
                HistogramRange = 2,
                SamplingRate = 135600000,
                CarrierFrequency = 13560000
            };
        }
        #endregion
    }
}
