using System.Windows.Controls;

namespace MPSimulator.Views.Waveform
{
    /// <summary>
    /// Expected and measured values of a TypeBViewModel, which makes itself this view's DataContext.
    /// </summary>
    public partial class TypeBView : UserControl
    {
        /// <summary>
        /// The view content is defined in the XAML file.
        /// </summary>
        public TypeBView()
        {
            InitializeComponent();
        }
    }
}
