/*
 * Runs simulations end to end against the answer table of the coupler: passing and failing frames,
 * stop on error, repeated runs, stopping a run, and card mode without a licence. Run starts a
 * simulation, optionally performs an action meanwhile, and blocks on ActionFinished, so each test
 * reads the results as if the run were synchronous.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MPReplay.Business;
using MPSDK.Coupler.CouplerType;
using MPSimulator.Business;
using Xunit;

namespace MPSimulator.Tests
{
    public class SimulationTests
    {
        internal static ExecutionResult[] Run(SimulatorPlayerController controller, bool stopOnError, Action whileRunning = null)
        {
            ExecutionResult[] results = null;
            var done = new ManualResetEvent(false);
            // Added before StartSimulation so an end raised right away is not missed.
            controller.ActionFinished += (s, e) => { results = e.Results; done.Set(); };
            controller.StartSimulation(stopOnError);
            if (whileRunning != null)
            {
                // Runs on the test thread while the simulation goes on, for example to stop it.
                whileRunning();
            }
            // Fails the test if no ActionFinished arrives within 10 seconds.
            Assert.True(done.WaitOne(10000));
            return results;
        }

        [Fact]
        public void AnsweredFramesPassAndAnUnansweredOneFails()
        {
            // Answer table keys and values are hex without spaces, while the trace lines use
            // spaced bytes.
            var controller = TestInput.NewController("26", "0400", "9320", "0102030404");
            TestInput.FromTrace(controller, "---> 26", "<-- 04 00", "---> 93 20", "<-- 01 02 03 04 04");
            var progress = new List<int>();
            controller.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);

            Assert.True(Assert.Single(Run(controller, false)).Result);
            // With two frames progress reads 0, 50 and 100; Distinct drops repeated reports.
            Assert.Equal(new[] { 0, 50, 100 }, progress.Distinct());
            // ResultRemote holds one line per exchange: the sent frame and the answer received.
            Assert.Equal(new[] { "---> 26 <-- 04 00", "---> 93 20 <-- 01 02 03 04 04" }, controller.ResultRemote);

            ((CTCL3)controller.Coupler).AnswerTable.Remove("9320");
            ExecutionResult failed = Assert.Single(Run(controller, false));
            Assert.False(failed.Result);
        }

        [Fact]
        public void StopOnErrorStopsAtTheUnansweredFrame()
        {
            var controller = TestInput.NewController("26", "0400");
            // Three sends: 26 answered, 93 20 unanswered, 26 answered again.
            TestInput.FromTrace(controller, "---> 26", "<-- 04 00", "---> 93 20", "<-- 01 02 03 04 04", "---> 26", "<-- 04 00");

            Assert.False(Run(controller, false)[0].Result);
            // Without stop on error all three frames are sent despite the failure.
            Assert.Equal(3, controller.ResultRemote.Count(m => m.StartsWith("--->")));

            // ResultRemote keeps growing across runs, so it is emptied before counting again.
            controller.ResultRemote.Clear();
            Assert.False(Run(controller, true)[0].Result);
            // With stop on error the count is 2: the run ends at the unanswered 93 20 and never
            // sends the last 26.
            Assert.Equal(2, controller.ResultRemote.Count(m => m.StartsWith("--->")));
        }

        [Fact]
        public void RepeatCountLoopsOnlyWhenRepeatExecutionIsOn()
        {
            var controller = TestInput.NewController("26", "0400");
            TestInput.FromTrace(controller, "---> 26", "<-- 04 00");
            controller.Model.SimulatorParameters.RepeatCount = 3;

            // RepeatCount 3 alone still gives a single result.
            Assert.Single(Run(controller, false));

            controller.Model.SimulatorParameters.RepeatExecution = true;
            var progress = new List<int>();
            controller.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
            ExecutionResult[] results = Run(controller, false);
            Assert.Equal(new[] { 0, 1, 2 }, results.Select(r => r.ResultId));
            Assert.All(results, r => Assert.True(r.Result));
            // Each of the three repetitions adds a third, rounded down: 33, 66, then 100.
            Assert.Equal(new[] { 33, 66, 100 }, progress.Distinct().OrderBy(x => x));
        }

        [Fact]
        public void StopSimulationEndsARunWaitingForAnAnswer()
        {
            var controller = TestInput.NewController("26", "0400");
            TestInput.FromTrace(controller, "---> 26", "<-- 04 00", "---> 93 20", "<-- 01 02 03 04 04");
            // The long timeout would keep the run on the unanswered 93 20; ending under 4000 ms
            // shows StopSimulation cut the wait.
            controller.Model.SimulatorParameters.ExecutionTimeout = 8000;
            var started = new ManualResetEvent(false);
            // The first progress report shows the run has begun before the stop is asked.
            controller.ProgressChanged += (s, e) => started.Set();
            Stopwatch watch = Stopwatch.StartNew();

            ExecutionResult result = Assert.Single(Run(controller, false, () =>
            {
                Assert.True(started.WaitOne(5000));
                Assert.True(controller.StopSimulation());
            }));
            Assert.False(result.Result);
            Assert.True(watch.ElapsedMilliseconds < 4000);
        }

        [Fact]
        public void CardModeIsRefusedWithoutALicence()
        {
            var controller = TestInput.NewController();
            // ChangeCoupler clears IsCardEmulationEnabled for this coupler, so card mode is
            // unlicensed for the run below.
            controller.Model.IsCardEmulationEnabled = true;
            controller.ChangeCoupler(new CTCL3());
            Assert.False(controller.Model.IsCardEmulationEnabled);

            TestInput.FromTrace(controller, "---> 26", "<-- 04 00");
            controller.Model.SimulatorParameters.EmulateCard = true;
            ExecutionResult refused = Assert.Single(Run(controller, false));
            // Turned off right away, as EmulateCard also reaches the persisted context other tests
            // read.
            controller.Model.SimulatorParameters.EmulateCard = false;
            Assert.False(refused.Result);
            // The refusal comes back as a failed result whose Error names the licence, not as a
            // thrown exception.
            Assert.Contains("licence", refused.Error.Message);
        }
    }
}
