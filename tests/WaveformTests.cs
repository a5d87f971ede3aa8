/*
 * Tests the waveform replay parts: capturing a reader waveform to an acquisition file, the checks
 * made before a capture, the settings each card type selects in the view model, and the signal
 * captured by the automatic modulation finder. Captures go through a WaveformReplayerController
 * with a CTCL3 coupler, taking their arguments from WaveformReplayerViewModel the way its dialog
 * would pass them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MP300Modules;
using MPModel.Tools.MpatFormat;
using MPSDK.Coupler.CouplerType;
using MPSDK.MPCom.Enumeration.ContactLess;
using MPSDK.Protocol;
using MPSDK.Scope.MeasurementResult;
using MPSimulator.Business;
using MPSimulator.Business.Analogic;
using MPSimulator.ViewModels.Waveform;
using SignalComponentModules.ModulationFinder.AutomaticModulationFinder;
using SignalProcessing.ObjectModel;
using Xunit;

namespace MPSimulator.Tests
{
    public class WaveformTests
    {
        [Fact]
        public void CaptureWritesAnAcquisitionWithTheDialogDefaults()
        {
            var controller = new WaveformReplayerController();
            controller.ChangeCoupler(new CTCL3());
            var replayer = new WaveformReplayerViewModel(controller);
            foreach (EClCardType cardType in new[] { EClCardType.CLT_ISO14443_4A_ATQA, EClCardType.CLT_ISO14443_4B_ATQB, EClCardType.CLT_ISOVCD_ICODE2 })
            {
                replayer.CardType = cardType;
                // Every argument is read from the view model after CardType is set, so the capture
                // uses the defaults that card type selects.
                AnalogueMeasurementResult result = controller.CaptureWaveformPcd(replayer.CardType, replayer.DataRate, replayer.PollingCommand, replayer.ScenarioTimeout, replayer.AddCrcPcd);
                // The capture is read back from the controller's TempFile through MpatReader.
                Signal signal = MpatReader.GetSignalFromFile(controller.TempFile);
                // Each card type must give a 135.6e6 sampling rate and more than 1000 points.
                Assert.Equal(135.6e6, signal.Characteristics.SamplingRate);
                Assert.True(signal.Points.Count > 1000);
                // Only the ATQA type yields a PcdWaveformTypeALowDataRate; the other two must give
                // another waveform type.
                Assert.Equal(cardType == EClCardType.CLT_ISO14443_4A_ATQA, result.PcdWaveform is PcdWaveformTypeALowDataRate);
            }
        }

        [Fact]
        public void CaptureRefusesAMissingCouplerOrPollingCommand()
        {
            var controller = new WaveformReplayerController();
            // Without a coupler the capture throws a plain Exception with the message Coupler
            // null.
            Exception noCoupler = Assert.Throws<Exception>(() => controller.CaptureWaveformPcd(EClCardType.CLT_ISO14443_4A_ATQA, EClDataRateRx.DR_ASK_106, "26", 2000, false));
            Assert.Equal("Coupler null", noCoupler.Message);
            controller.ChangeCoupler(new CTCL3());
            // A polling command of only whitespace counts as empty.
            Exception noCommand = Assert.Throws<Exception>(() => controller.CaptureWaveformPcd(EClCardType.CLT_ISO14443_4A_ATQA, EClDataRateRx.DR_ASK_106, " ", 2000, false));
            Assert.Equal("Empty polling command", noCommand.Message);
        }

        [Fact]
        public void CardTypeSetsDataRatePollingCommandCrcAndDelay()
        {
            var replayer = new WaveformReplayerViewModel(new WaveformReplayerController());
            // Each entry joins DataRate, PollingCommand, AddCrcPcd and GetDelay(); for example
            // Type_F_212 gives DR_ASK_212, 0600FFFF0000, True and 0.
            var expected = new Dictionary<EClCardType, string>
            {
                { EClCardType.CLT_ISO14443_4A_ATQA, "DR_ASK_106 26 False -1000000" },
                { EClCardType.CLT_ISO14443_4B_ATQB, "DR_ASK_106 050000 True -1000000" },
                { EClCardType.Type_F_212, "DR_ASK_212 0600FFFF0000 True 0" },
                { EClCardType.Type_F_424, "DR_ASK_424 0600FFFF0000 True 0" },
                { EClCardType.CLT_ISOVCD_ICODE2, "DR_ASK_106 260100 True 200000" }
            };
            // CardTypes must list exactly these five types, in any order.
            Assert.Equal(expected.Keys.OrderBy(t => t), replayer.CardTypes.OrderBy(t => t));
            foreach (EClCardType cardType in replayer.CardTypes)
            {
                replayer.CardType = cardType;
                Assert.Equal(expected[cardType], string.Join(" ", replayer.DataRate, replayer.PollingCommand, replayer.AddCrcPcd, replayer.GetDelay()));
            }
        }

        [Fact]
        public void ModulationFinderCapturesADemodulatedSignalCutAtItsOffset()
        {
            var coupler = new CTCL3();
            var devices = new CDevicesHandlerTypeA(coupler, null, null, false);
            WaveshapeGeneratorUtils.InitTcl3(devices, new Mp500AnalogMeasurement(coupler));
            // IterationMaximum 1 limits the search to one iteration; the Consigne shape sets the
            // edges, a 2.5e-6 pause and the 135.6e6 sampling rate the capture must report.
            var parameters = new AutomaticModulationFinderParameters
            {
                DevicesHandler = devices,
                CommandsHandler = new CCommandsHandlerTypeA(devices.ProtocolInterface as IR14443_TypeA),
                ModulationType = EModulationType.Amplitude,
                DataRate = DataRate.Rate_106,
                PowerFieldThousand = 1000,
                IterationMaximum = 1,
                Consigne = new Waveshape
                {
                    FallingEdge = new List<int> { 1000, 500, 0 },
                    RisingEdge = new List<int> { 0, 500, 1000 },
                    PauseTime = 2.5e-6,
                    SignalSamplingRate = 135.6e6,
                    Modulation = new AModulation()
                }
            };

            // StartResearch returns a result whose Signal is the capture checked below.
            Signal signal = new AutomaticModulationSapFinder(coupler, parameters).StartResearch().Signal;
            // 2500 samples less the 4000 ns capture delay and the 400 ns trigger delay (596 samples).
            Assert.Equal(2500 - 596, signal.Points.Count);
            Assert.Equal(135.6e6, signal.Characteristics.SamplingRate);
            // The points must fall below 0.2 and rise above 0.8, so the capture spans both the
            // pause and the full level.
            Assert.True(signal.Points.Min(p => p.Y) < 0.2 && signal.Points.Max(p => p.Y) > 0.8);

            parameters.ModulationType = EModulationType.Subcarrier;
            // For Subcarrier, GetSignal with the Consigne's pause and edges must give 10000
            // points, with no cut applied.
            Assert.Equal(10000, new AutomaticModulationSapFinder(coupler, parameters).GetSignal(2.5e-6, parameters.Consigne.FallingEdge, parameters.Consigne.RisingEdge).Points.Count);
            parameters.ModulationType = (EModulationType)99;
            // An undefined modulation type is rejected while the finder is being built, with
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new AutomaticModulationSapFinder(coupler, parameters));
        }
    }
}
