/*
 * Messenger message carrying a Scenario. SimulatorPlayerModel sends one each time its
 * CurrentScenario setter runs.
 */
using GalaSoft.MvvmLight.Messaging;
using MPReplay.Business;

namespace MPSimulator.Message
{
    public class ScenarioChangedMessage : GenericMessage<Scenario>
    {
        public ScenarioChangedMessage(Scenario content)
            : base(content)
        {
        }

        public ScenarioChangedMessage(object sender, Scenario content)
            : base(sender, content)
        {
        }

        public ScenarioChangedMessage(object sender, object target, Scenario content)
            : base(sender, target, content)
        {
        }
    }
}
