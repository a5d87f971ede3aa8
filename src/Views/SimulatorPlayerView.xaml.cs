using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MPModel.Resources;
using MPReplay.Business;
using MPSimulator.ViewModels;
using WPFControls.Behaviors;

namespace MPSimulator.Views
{
    /// <summary>
    /// The plug-in's main view over a SimulatorPlayerViewModel: the digital simulator and the analog side. The width of its
    /// left panel and the height of its log are kept in the host's settings.
    /// </summary>
    public partial class SimulatorPlayerView : UserControl
    {
        private const double DefaultLeftPanelWidth = 380;
        private const double DefaultLogPanelHeight = 150;
        private const string RequestFormat = "MPSimulator.Request";

        private Point _dragStart;

        /// <summary>
        /// Merges <paramref name="resources"/> (which holds "SimulatorLocator") into the view's resources and runs
        /// <paramref name="loaded"/> once the view is loaded.
        /// </summary>
        public SimulatorPlayerView(ResourceDictionary resources, RoutedEventHandler loaded)
        {
            Resources.MergedDictionaries.Add(resources);
            InitializeComponent();
            Loaded += loaded;
        }

        /// <summary>
        /// Stores the current panel sizes in the host's settings and saves them.
        /// </summary>
        public void SaveLayout()
        {
            CPersistentContext.SimulatorLeftPanelWidth = LeftColumn.ActualWidth;
            CPersistentContext.SimulatorLogPanelHeight = LogRow.ActualHeight;
            CPersistentContext.Save();
        }

        /// <summary>
        /// Applies the panel sizes saved in the host's settings; <paramref name="layout"/> is not used.
        /// </summary>
        public void LoadLayout(object layout)
        {
            ApplyLayout(CPersistentContext.SimulatorLeftPanelWidth, CPersistentContext.SimulatorLogPanelHeight);
        }

        /// <summary>
        /// Puts the panels back to their default sizes.
        /// </summary>
        public void ResetLayout()
        {
            ApplyLayout(DefaultLeftPanelWidth, DefaultLogPanelHeight);
        }

        /// <summary>
        /// A size of zero or less (never saved) gives the default.
        /// </summary>
        private void ApplyLayout(double leftPanelWidth, double logPanelHeight)
        {
            LeftColumn.Width = new GridLength(leftPanelWidth > 0 ? leftPanelWidth : DefaultLeftPanelWidth);
            LogRow.Height = new GridLength(logPanelHeight > 0 ? logPanelHeight : DefaultLogPanelHeight);
        }

        private void RequestList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(RequestList);
        }

        /// <summary>
        /// Starts dragging the request under the mouse once the mouse has moved far enough with the left button down.
        /// </summary>
        private void RequestList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Vector moved = e.GetPosition(RequestList) - _dragStart;
            if (e.LeftButton != MouseButtonState.Pressed || (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }
            var item = ItemsControl.ContainerFromElement(RequestList, e.OriginalSource as DependencyObject) as ListViewItem;
            if (item != null)
            {
                DragDrop.DoDragDrop(item, new DataObject(RequestFormat, item.DataContext), DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Moves the dragged request to the place of the request it is dropped on, through the toolbar's MoveCommand.
        /// </summary>
        private void RequestList_Drop(object sender, DragEventArgs e)
        {
            var vm = DataContext as SimulatorPlayerViewModel;
            var target = ItemsControl.ContainerFromElement(RequestList, e.OriginalSource as DependencyObject) as ListViewItem;
            var request = e.Data.GetData(RequestFormat) as IReaderRequest;
            if (vm == null || target == null || request == null)
            {
                return;
            }
            int oldIndex = RequestList.Items.IndexOf(request);
            int newIndex = RequestList.Items.IndexOf(target.DataContext);
            if (oldIndex >= 0 && newIndex >= 0 && oldIndex != newIndex)
            {
                vm.ToolbarViewModel.MoveCommand.Execute(new ProcessDropEventArgs<IReaderRequest>(oldIndex, newIndex));
            }
        }
    }
}
