using System.Windows.Controls;

namespace MPSimulator.Views.Waveform
{
    /// <summary>
    /// Capture settings of a new field acquisition, shown as a modal dialog over a WaveformReplayerViewModel.
    /// </summary>
    public partial class WaveformReplayerView : UserControl
    {
        /// <summary>
        /// The view content is defined in the XAML file.
        /// </summary>
        public WaveformReplayerView()
        {
            InitializeComponent();
        }
    }
}
