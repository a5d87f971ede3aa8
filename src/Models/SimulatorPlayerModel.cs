/*
 * Holds the current scenario, the replayer parameters, the timing view models and the generated
 * script. Each assignment to CurrentScenario sends a ScenarioChangedMessage on the default
 * Messenger, even when the same scenario is assigned again.
 */
using GalaSoft.MvvmLight.Messaging;
using MPReplay.Business;
using MPScript.BusinessObjects;
using MPSimulator.Business;
using MPSimulator.Message;
using MPSimulator.ViewModels;
using System;


namespace MPSimulator.Models
{
    public class SimulatorPlayerModel
    {
        private Scenario _currentScenario;
        public Scenario CurrentScenario
        {
            get { return _currentScenario; } 
            set
            {
                _currentScenario = value;
                OnCurrentScenarioChanged();
            }
        }

        public ReplayerParameters SimulatorParameters { get; set; }

        public SimulatorTimmingViewModel SimulatorTimming { get; set; }

        public SimulatorTimmingCardViewModel SimulatorTimmingCard { get; set; }

        public bool IsCardEmulationEnabled { get; set; }

        public CScript GeneratedScript { get; set; }

        public SimulatorPlayerModel()
        {
            // Because this goes through the setter, a message is sent during construction. The
            // Scenario constructor therefore sends two messages.
            CurrentScenario = new Scenario("New Scenario");
            SimulatorParameters = new ReplayerParameters();
            SimulatorParameters.FilterChanged += SimulatorParameters_FilterChanged;
            SimulatorTimming = new SimulatorTimmingViewModel();
            SimulatorTimmingCard = new SimulatorTimmingCardViewModel();
        }

        /// <summary>
        /// Copies the filters into whichever scenario is current when the event fires. A scenario
        /// assigned later only gets them on the next filter change.
        /// </summary>
        private void SimulatorParameters_FilterChanged(object sender, EventArgs e)
        {
            CurrentScenario.FilterBegin = SimulatorParameters.BeginFilter;
            CurrentScenario.FilterEnd = SimulatorParameters.EndFilter;
        }

        public SimulatorPlayerModel(Scenario scenario) : this()
        {
            CurrentScenario = scenario;
        }

        protected virtual void OnCurrentScenarioChanged()
        {
            Messenger.Default.Send<ScenarioChangedMessage>(new ScenarioChangedMessage(CurrentScenario));
        }
    }
}
