using System.Windows.Controls;

namespace MPSimulator.Views
{
    /// <summary>
    /// Interaction logic for SimulatorLogView.xaml
    /// </summary>
    public partial class SimulatorLogView : UserControl
    {
        /// <summary>
        /// Has no logic of its own beyond loading the XAML.
        /// </summary>
        public SimulatorLogView()
        {
            InitializeComponent();
        }
    }
}
