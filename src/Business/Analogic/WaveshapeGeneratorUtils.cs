/*
 * Static helpers for the analogue waveshape path. InitTcl3 prepares the device and the analogue
 * input in a fixed order, then loads a default waveform whose falling and rising edges are integer
 * ramps between 0 and 1000, built by CreateFallPoints and CreateRisePoints.
 * GetAnalyzerTransformation returns the same filter, demodulation and histogram settings that
 * AutomaticModulationSapFinder builds privately, so captures taken elsewhere can be processed the
 * same way.
 */
using MP300Modules;
using MP300Modules.Enums;
using MPSDK.SignalGeneration;
using System.Collections.Generic;
using SignalProcessing.DemodulatorFunctions.ObjectModel;
using SignalProcessing.FilterFunctions;
using SignalProcessing.Tools.ObjectModel;

namespace MPSimulator.Business.Analogic
{
    public static class WaveshapeGeneratorUtils
    {
        /// <summary>
        /// Activates the receive channel and sets the analogue input to the 1000000 impedance value
        /// and the 10 V voltmeter range. It then selects the card type and TclV2 modulation
        /// generation before loading the default edges, the same selection order
        /// AutomaticModulationSapFinder.GetSignal uses.
        /// </summary>
        public static void InitTcl3(CDevicesHandler deviceHandler, Mp500AnalogMeasurement mp500Measure)
        {
            deviceHandler.ActivateRxChannel();
            mp500Measure.SelectInputImpedanceAnalogIn(EAnalogInImpedance.Value1000000);
            mp500Measure.SelectVoltmeterRange(EVoltRange.Range10V);
            deviceHandler.SelectCardType();
            deviceHandler.SelectModulationGeneration(EModulationGenerationMode.TclV2);
            deviceHandler.SetTCL2WaveformConditionNoField(CreateBasicWaveshapeReturn());
        }

        /// <summary>
        /// Builds a descending ramp from highLevel to lowLevel in steps of (highLevel - lowLevel) /
        /// nbPoints using integer division, starting with highLevel and ending with lowLevel.
        /// Example: (3, 1000, 0) gives a step of 333 and the list 1000, 667, 334, 1, 0, so the last
        /// step is shorter when the span is not a multiple of nbPoints.
        /// </summary>
        private static List<int> CreateFallPoints(int nbPoints, int highLevel, int lowLevel)
        {
            var list = new List<int> { highLevel };

            int interval = (highLevel - lowLevel) / nbPoints;
            int level = highLevel - interval;
            while (level > lowLevel)
            {
                list.Add(level);
                level -= interval;
            }

            list.Add(lowLevel);
            return list;
        }

        /// <summary>
        /// Mirror of CreateFallPoints, ascending from lowLevel to highLevel; with (200, 1000, 0)
        /// the step is 5 and the list is 0, 5, ..., 995, 1000, which is 201 values.
        /// </summary>
        private static List<int> CreateRisePoints(int nbPoints, int highLevel, int lowLevel)
        {
            var list = new List<int> { lowLevel };

            int interval = (highLevel - lowLevel) / nbPoints;
            int level = lowLevel + interval;
            while (level < highLevel)
            {
                list.Add(level);
                level += interval;
            }

            list.Add(highLevel);
            return list;
        }

        private static WaveShapeReturn CreateBasicWaveshapeReturn()
        {
            // Both edges use 200 steps between 0 and 1000, so each holds 201 points: falls run
            // from 1000 down to 0 and rises from 0 up to 1000.
            var falls = CreateFallPoints(200, 1000, 0);
            var rises = CreateRisePoints(200, 1000, 0);

            // The 1.356E+8 sampling rate equals the SamplingRate in GetAnalyzerTransformation, ten
            // times its 13560000 carrier frequency.
            return new WaveShapeReturn { FallingEdge = falls, RisingEdge = rises, PauseTime = 2.5E-6, SignalSamplingRate = 1.356E+8 };
        }




        //Do not move this method to SignalProcessing because its origin is in Mp300Module
        public static SignalAnalyzerTransformation GetAnalyzerTransformation()
        {
            // Returns a new instance on each call, so a caller can change the filters or
            // demodulator settings without affecting other callers.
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
                },





                PostDemodulationFilters =
                    new List<AbstractFilter>
                        {
                            new FIRFilter
                                {
                                    // Ten equal taps form a ten-sample moving window over the
                                    // demodulated signal, applied with a Delay of 18.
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

    }
}
