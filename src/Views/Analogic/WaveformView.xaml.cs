using System.Windows.Controls;

namespace MPSimulator.Views.Analogic
{
    /// <summary>
    /// Interaction logic for WaveformView.xaml
    /// </summary>
    public partial class WaveformView : UserControl
    {
        /// <summary>
        /// The view content is defined in the XAML file.
        /// </summary>
        public WaveformView()
        {
            InitializeComponent();
        }
    }
}
