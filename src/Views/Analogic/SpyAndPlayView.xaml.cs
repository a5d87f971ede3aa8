using System.Windows.Controls;

namespace MPSimulator.Views.Analogic
{
    /// <summary>
    /// Interaction logic for SpyAndPlayView.xaml
    /// </summary>
    public partial class SpyAndPlayView : UserControl
    {
        /// <summary>
        /// The view content is defined in the XAML file.
        /// </summary>
        public SpyAndPlayView()
        {
            InitializeComponent();
        }
    }
}
