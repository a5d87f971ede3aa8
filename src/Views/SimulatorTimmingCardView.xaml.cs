/*
 * Code-behind for the SimulatorTimmingCardView control; its constructor only loads the
 * XAML-defined content through InitializeComponent.
 */
using System.Windows.Controls;

namespace MPSimulator.Views
{
    /// <summary>
    /// Interaction logic for SimulatorTimmingCardView.xaml
    /// </summary>
    public partial class SimulatorTimmingCardView : UserControl
    {
        public SimulatorTimmingCardView()
        {
            InitializeComponent();
        }
    }
}
