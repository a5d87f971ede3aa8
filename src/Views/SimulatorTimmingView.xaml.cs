using System.Windows.Controls;

namespace MPSimulator.Views
{
    /// <summary>
    /// Interaction logic for SimulatorTimmingView.xaml
    /// </summary>
    public partial class SimulatorTimmingView : UserControl
    {
        /// <summary>
        /// The view content is defined in the XAML file.
        /// </summary>
        public SimulatorTimmingView()
        {
            InitializeComponent();
        }
    }
}
