using System.IO;
using MPReplay.Business;
using MPSimulator.Business;
using MPSimulator.Models;
using Xunit;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;

namespace MPSimulator.Tests
{
    public class ScenarioFileTests
    {
        [Fact]
        public void LoadScenarioAppliesForcedTimingsOnce()
        {
            var controller = new SimulatorPlayerController(new SimulatorPlayerModel());
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mpscenario");
            Scenario.SaveScenario(new Scenario("A"), new FileInfo(path));

            controller.ForceTimingRemote(1234, null, null, null, null, null, null, null, null, null);
            controller.LoadScenario(new FileInfo(path));
            Assert.Equal(1234, controller.Model.CurrentScenario.TimingsReader.FdtPcd);
        }
    }
}
