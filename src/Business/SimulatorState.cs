using MPModel.Interfaces.Plugins;

namespace MPSimulator.Business
{
    /// <summary>
    /// The state the simulator plug-in reports to the host.
    /// </summary>
    public class SimulatorState : PluginState
    {
    }
}
