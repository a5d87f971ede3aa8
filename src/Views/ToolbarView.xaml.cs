using System.Windows.Controls;

namespace MPSimulator.Views
{
    /// <summary>
    /// Interaction logic for ToolbarView.xaml
    /// </summary>
    public partial class ToolbarView : UserControl
    {
        /// <summary>
        /// The toolbar content is defined in the XAML file.
        /// </summary>
        public ToolbarView()
        {
            InitializeComponent();
        }
    }
}
