/*
 * Empty model class that holds no state and has only a parameterless constructor.
 */
namespace MPSimulator.Models
{
    public class WaveformModel
    {
        public WaveformModel()
        {
        }
    }
}
