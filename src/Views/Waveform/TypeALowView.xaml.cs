using System.Windows.Controls;

namespace MPSimulator.Views.Waveform
{
    /// <summary>
    /// Expected and measured values of a TypeALowViewModel, which makes itself this view's DataContext.
    /// </summary>
    public partial class TypeALowView : UserControl
    {
        /// <summary>
        /// The view content is defined in the XAML file.
        /// </summary>
        public TypeALowView()
        {
            InitializeComponent();
        }
    }
}
