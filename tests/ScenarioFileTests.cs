/*
 * Holds TestInput, the helpers every test class uses to build a controller, turn a trace file into
 * the current scenario and pick temporary file names, plus tests for loading scenarios and saving
 * them as scenario or script files. Parallel runs are turned off for the assembly, so tests that
 * change shared static state such as CPersistentContext do not overlap.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DecodeUtils.Events;
using MPReplay.Business;
using MPSDK.Coupler.CouplerType;
using MPSimulator.Business;
using MPSimulator.Models;
using Xunit;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MPSimulator.Tests
{
    internal static class TestInput
    {
        // Parameters reset; the virtual coupler answers the (frame, answer) pairs.
        internal static SimulatorPlayerController NewController(params string[] answers)
        {
            // ReinitParameter restores the defaults, then trace timing is turned off and
            // ExecutionTimeout set to 50 so a run waiting on a missing answer ends soon.
            var controller = new SimulatorPlayerController(new SimulatorPlayerModel());
            controller.ReinitParameter();
            controller.Model.SimulatorParameters.GetTraceTiming = false;
            controller.Model.SimulatorParameters.ExecutionTimeout = 50;
            var coupler = new CTCL3();
            // Arguments are read in pairs, so NewController("26", "0400") maps 26 to 0400; an odd
            // last value is ignored because i + 1 must stay in range.
            for (int i = 0; i + 1 < answers.Length; i += 2)
            {
                coupler.AnswerTable[answers[i]] = answers[i + 1];
            }
            // The coupler is installed only once its table is filled.
            controller.ChangeCoupler(coupler);
            return controller;
        }

        // The trace converted and made current as the conversion handler does.
        internal static Scenario FromTrace(SimulatorPlayerController controller, params string[] lines)
        {
            string path = TempFile(".mplog");
            File.WriteAllLines(path, lines);
            // Set by the ConversionTerminated handler; it stays null if that event never fires.
            CEventBase[] events = null;
            var converter = new TraceConverter(new FileInfo(path));
            converter.ConversionTerminated += (s, e) => { events = e.Requests; };
            // Waiting on the decode makes the handler's events available before the scenario is
            // built.
            converter.DecodeAsync(false).Wait();
            SimulatorPlayerModel model = controller.Model;
            // Built with the current filter parameters and with the timings both editors give at
            // this moment.
            model.CurrentScenario = new Scenario(new List<CEventBase>(events), "Not Saved Scenario", model.SimulatorParameters.BeginFilter,
                model.SimulatorParameters.EndFilter, false, model.SimulatorTimming.GetTimingsReader(), model.SimulatorTimmingCard.GetTimingsCard());
            return model.CurrentScenario;
        }

        internal static string TempFile(string extension)
        {
            // A random name in the temp folder; the file is not created, which lets tests use it
            // as a missing file.
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
        }
    }

    public class ScenarioFileTests
    {
        [Fact]
        public void LoadScenarioAppliesForcedTimingsOnce()
        {
            var controller = TestInput.NewController();
            string path = TestInput.TempFile(".mpscenario");
            // An empty scenario is saved so loading it only brings the forced timings into play.
            Scenario.SaveScenario(new Scenario("A"), new FileInfo(path));

            // Only the reader and card FdtPcd are forced; every other value is null.
            controller.ForceTimingRemote(1234, 5678, null, null, null, null, null, null, null, null);
            controller.LoadScenario(new FileInfo(path));
            Assert.Equal(1234, controller.Model.CurrentScenario.TimingsReader.FdtPcd);
            Assert.Equal(5678, controller.Model.CurrentScenario.TimingsCard.FdtPcd);

            // Loading the same file again gives 0, so the forced values apply to one load only.
            controller.LoadScenario(new FileInfo(path));
            Assert.Equal(0, controller.Model.CurrentScenario.TimingsReader.FdtPcd);
            Assert.Equal(0, controller.Model.CurrentScenario.TimingsCard.FdtPcd);
        }

        [Fact]
        public void SaveScenarioWritesTheEditorTimingsUnlessTraceTimingsAreAsked()
        {
            var controller = TestInput.NewController();
            // The second sent frame, 93 20, has no answer in the trace and is saved with an empty
            // expected answer.
            Scenario scenario = TestInput.FromTrace(controller, "---> 26", "<-- 04 00", "---> 93 20");
            controller.Model.SimulatorTimming.Fdt = 4000;
            controller.Model.SimulatorTimmingCard.TR0 = 7;
            // While GetTraceTiming is off, saving replaces this 900 with the editor's Fdt of 4000.
            scenario.TimingsReader = new ScenarioTimingsReader { FdtPcd = 900 };
            string path = TestInput.TempFile(".mpscenario");

            controller.SaveScenario(new FileInfo(path));
            Scenario saved = Scenario.LoadScenario(new FileInfo(path));
            Assert.Equal(new[] { "26", "93 20" }, saved.Requests.Select(r => r.Frame));
            Assert.Equal(new[] { "04 00", "" }, saved.Requests.Select(r => r.ExpectedAnswer));
            Assert.Equal(4000, saved.TimingsReader.FdtPcd);
            Assert.Equal(7, saved.TimingsCard.TR0);

            // With GetTraceTiming on, the scenario's own timings are written; the parameterless
            // SaveScenario writes to the path used before.
            controller.Model.SimulatorParameters.GetTraceTiming = true;
            scenario.TimingsReader = new ScenarioTimingsReader { FdtPcd = 900 };
            controller.SaveScenario();
            Assert.Equal(900, Scenario.LoadScenario(new FileInfo(path)).TimingsReader.FdtPcd);
        }

        [Fact]
        public void SaveScenarioAsScriptWritesEachFrameItsAnswerAndTheTimeout()
        {
            var controller = TestInput.NewController();
            TestInput.FromTrace(controller, "---> 26", "<-- 04 00", "---> 93 20");
            controller.Model.SimulatorParameters.ExecutionTimeout = 250;
            controller.Model.SimulatorTimming.Fdt = 4000;
            string path = TestInput.TempFile(".mpscript");

            // Expected: a header with the mode and ExecutionTimeout, a reader timings line with
            // the editor's Fdt, then one EXCHANGE per frame with spaces removed and - for no
            // answer, code 0 for the answered frame and 1 for the other.
            controller.SaveScenarioAsScript(new FileInfo(path));
            string[] lines = File.ReadAllLines(path);
            Assert.Contains(lines, l => l.StartsWith("# mode=READER timeout=250 "));
            Assert.Contains(lines, l => l.StartsWith("TIMINGS_READER fdt=4000 "));
            Assert.Equal(
                new[] { "EXCHANGE send=26 expect=0400 code=0 timeout=250 fdt=0", "EXCHANGE send=9320 expect=- code=1 timeout=250 fdt=0" },
                lines.Where(l => l.StartsWith("EXCHANGE")));
        }
    }
}
