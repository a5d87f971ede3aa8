/*
 * Checks how the simulator controller carries timings and replay parameters: timings forced
 * remotely, the editor view models that turn values into scenario timings, saving and loading
 * configuration and model files, and remote parameter setting and reset. Each test builds its own
 * controller through TestInput.NewController, so it starts from reset parameters with trace timing
 * off and ExecutionTimeout 50.
 */
using System.IO;
using System.Linq;
using MPReplay.Business;
using MPSimulator.Business;
using MPSimulator.Models;
using MPSimulator.ViewModels;
using Xunit;

namespace MPSimulator.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ForcedTimingsReachTheNextRunOnlyAndNullKeepsTheEditorValue()
        {
            var controller = TestInput.NewController();
            SimulatorPlayerModel model = controller.Model;
            // These editor values are the ones the forced call below leaves null, so they must
            // reach the run's timings unchanged.
            model.SimulatorTimming.Fwt = 300;
            model.SimulatorTimming.GuardTime = 40;
            model.SimulatorTimmingCard.TR1 = 50;

            // The first two values land in the reader and card FdtPcd, the fifth to eighth in
            // SofLow, SofHigh, Eof and Egt on both sides, the ninth in card TR0; the nulls leave
            // the editors' Fwt, GuardTime and TR1 in place.
            controller.ForceTimingRemote(1000, 2000, null, null, 10, 11, 12, 13, 14, null);
            // Run blocks until ActionFinished, so the scenario's timings are read after the run
            // has used them.
            SimulationTests.Run(controller, false);
            ScenarioTimingsReader r = model.CurrentScenario.TimingsReader;
            ScenarioTimingsCard c = model.CurrentScenario.TimingsCard;
            Assert.Equal(new long[] { 1000, 300, 40, 10, 11, 12, 13 }, new[] { r.FdtPcd, r.Fwt, r.GuardTime, r.SofLow, r.SofHigh, r.Eof, r.Egt });
            Assert.Equal(new long[] { 2000, 10, 11, 12, 13, 14, 50 }, new[] { c.FdtPcd, c.SofLow, c.SofHigh, c.Eof, c.Egt, c.TR0, c.TR1 });

            // A second run with no new forced call gets card FdtPcd 0, so the forced values serve
            // one run and are not written into the editors.
            SimulationTests.Run(controller, false);
            Assert.Equal(0, model.CurrentScenario.TimingsCard.FdtPcd);
        }

        [Fact]
        public void TimingEditorsStoreAOneAsTwoForTheFrameTimingsOnly()
        {
            // Setting 1 everywhere gives 2 for SofLow, SofHigh, Eof and Egt but keeps 1 for
            // GuardTime, Fdt and Fwt.
            var reader = new SimulatorTimmingViewModel { SofLow = 1, SofHigh = 1, Eof = 1, Egt = 1, GuardTime = 1, Fdt = 1, Fwt = 1 };
            ScenarioTimingsReader r = reader.GetTimingsReader();
            Assert.Equal(new long[] { 2, 2, 2, 2, 1, 1, 1 }, new[] { r.SofLow, r.SofHigh, r.Eof, r.Egt, r.GuardTime, r.FdtPcd, r.Fwt });

            // The card editor follows the same rule: the four frame values become 2 while TR0, TR1
            // and Fdt stay 1.
            var card = new SimulatorTimmingCardViewModel { SofLow = 1, SofHigh = 1, Eof = 1, Egt = 1, TR0 = 1, TR1 = 1, Fdt = 1 };
            ScenarioTimingsCard c = card.GetTimingsCard();
            Assert.Equal(new long[] { 2, 2, 2, 2, 1, 1, 1 }, new[] { c.SofLow, c.SofHigh, c.Eof, c.Egt, c.TR0, c.TR1, c.FdtPcd });
        }

        [Fact]
        public void SavedConfigurationLoadsBackParametersAndTimings()
        {
            // Parameters and both timing editors are moved off NewController's defaults so that
            // values read back can only have come through the file.
            var source = TestInput.NewController();
            ReplayerParameters p = source.Model.SimulatorParameters;
            p.UseDynamicUID = true;
            p.ExecutionTimeout = 321;
            p.RepeatCount = 4;
            p.GetTraceTiming = true;
            p.ExpectedErrorCode = 7;
            source.Model.SimulatorTimming.Fwt = 555;
            source.Model.SimulatorTimmingCard.TR1 = 66;
            // TempFile only makes a random name in the temp folder; SaveConfiguration creates the
            // file.
            string path = TestInput.TempFile(".xml");
            source.SaveConfiguration(path);

            // A second controller loads the file, so nothing is shared with the source except the
            // file.
            var target = TestInput.NewController();
            target.LoadConfiguration(path);
            ReplayerParameters q = target.Model.SimulatorParameters;
            // ExecutionTimeout is compared as 321L because object equality between a boxed int and
            // a boxed long is false.
            Assert.Equal(new object[] { true, 321L, 4, true, 7 }, new object[] { q.UseDynamicUID, q.ExecutionTimeout, q.RepeatCount, q.GetTraceTiming, q.ExpectedErrorCode });
            Assert.Equal(555, target.Model.SimulatorTimming.Fwt);
            Assert.Equal(66, target.Model.SimulatorTimmingCard.TR1);
        }

        [Fact]
        public void LoadConfigurationRemoteAnswersFalseForAMissingOrBrokenFile()
        {
            var controller = TestInput.NewController();
            string broken = TestInput.TempFile(".xml");
            // Unclosed elements make the XML unreadable.
            File.WriteAllText(broken, "<ConfigurationSimulation><TimingsReader>");
            string good = TestInput.TempFile(".xml");
            controller.SaveConfiguration(good);
            // Changed after the good file was saved with 50, so the two failed loads are seen to
            // leave 70 and the good one to bring back 50.
            controller.Model.SimulatorParameters.ExecutionTimeout = 70;

            // A fresh TempFile name that was never written serves as the missing file.
            Assert.False(controller.LoadConfigurationRemote(TestInput.TempFile(".xml")));
            Assert.False(controller.LoadConfigurationRemote(broken));
            Assert.Equal(70, controller.Model.SimulatorParameters.ExecutionTimeout);
            Assert.True(controller.LoadConfigurationRemote(good));
            Assert.Equal(50, controller.Model.SimulatorParameters.ExecutionTimeout);
        }

        [Fact]
        public void RemoteParametersApplyAndReinitRestoresTheDefaults()
        {
            var controller = TestInput.NewController();
            ReplayerParameters p = controller.Model.SimulatorParameters;

            // Of the six true flags the assert pairs them, in order, with UseDynamicUID,
            // UseDeterministicMode, BeginFilter, AddFdtToScript, LaunchSpy and EmvDecoding.
            controller.ApplyRemoteParameter(false, 5, 700, 1, true, true, true, true, true, true);
            Assert.False(p.RepeatExecution);
            Assert.Equal(new object[] { 5, 700L, 1, true, true, true, true, true, true }, new object[] { p.ExpectedErrorCode, p.ExecutionTimeout, p.RepeatCount, p.UseDynamicUID, p.UseDeterministicMode, p.BeginFilter, p.AddFdtToScript, p.LaunchSpy, p.EmvDecoding });
            // The BeginFilter value also reaches the current scenario's FilterBegin.
            Assert.True(controller.Model.CurrentScenario.FilterBegin);
            // The first argument is false both times, yet RepeatExecution ends off with
            // RepeatCount 1 and on with RepeatCount 3.
            controller.ApplyRemoteParameter(false, 0, 700, 3, false, false, false, false, false, false);
            Assert.True(p.RepeatExecution);
            Assert.Equal(3, p.RepeatCount);

            // Set directly so the reset is seen to clear them as well.
            p.EndFilter = true;
            p.EmulateCard = true;
            controller.ReinitParameter();
            // Defaults after ReinitParameter: every flag off, ExecutionTimeout 10000,
            // ExpectedErrorCode 0 and RepeatCount 1.
            Assert.Equal(
                new object[] { false, false, false, false, false, 10000L, 0, false, 1, false, false, false },
                new object[] { p.AddFdtToScript, p.EmvDecoding, p.BeginFilter, p.UseDeterministicMode, p.UseDynamicUID, p.ExecutionTimeout, p.ExpectedErrorCode, p.RepeatExecution, p.RepeatCount, p.EmulateCard, p.LaunchSpy, p.EndFilter });
        }

        [Fact]
        public void SavedModelLoadsBackItsScenarioParametersAndTimings()
        {
            var controller = TestInput.NewController();
            // Lines starting with ---> are sent frames and those with <-- their answers; the
            // scenario keeps 26 and 93 20 as requests.
            TestInput.FromTrace(controller, "---> 26", "<-- 04 00", "---> 93 20");
            SimulatorPlayerModel saved = controller.Model;
            saved.SimulatorTimming.Fdt = 4321;
            saved.SimulatorTimmingCard.TR0 = 12;
            saved.SimulatorParameters.RepeatCount = 5;
            string path = TestInput.TempFile(".xml");
            controller.SaveModel(path);
            // Changed after saving, so reading 5 back proves LoadModel replaced the parameters
            // from the file.
            saved.SimulatorParameters.RepeatCount = 2;

            controller.LoadModel(path);
            // Model is read again after LoadModel instead of reusing saved, so the asserts look at
            // whatever model the controller holds after loading.
            SimulatorPlayerModel loaded = controller.Model;
            Assert.Equal(new[] { "26", "93 20" }, loaded.CurrentScenario.Requests.Select(q => q.Frame));
            Assert.Equal(4321, loaded.SimulatorTimming.Fdt);
            Assert.Equal(12, loaded.SimulatorTimmingCard.TR0);
            Assert.Equal(5, loaded.SimulatorParameters.RepeatCount);
        }
    }
}
