/*
 * Bundles the replay parameters with the reader and card scenario timings into one settable
 * object; the parameterless constructor leaves all three at their defaults, and the other assigns
 * each from its argument.
 */
using MPReplay.Business;

namespace MPSimulator.Business
{
    public class ConfigurationSimulation
    {
        public ScenarioTimingsReader TimingsReader { get; set; }
        public ScenarioTimingsCard TimingsCard { get; set; }
        public ReplayerParameters SimulatorParameters { get; set; }

        public ConfigurationSimulation() { }

        public ConfigurationSimulation(ReplayerParameters param, ScenarioTimingsReader timingsReader, ScenarioTimingsCard timingsCard)
        {
            TimingsReader = timingsReader;
            TimingsCard = timingsCard;
            SimulatorParameters = param;
        }
    }
}
