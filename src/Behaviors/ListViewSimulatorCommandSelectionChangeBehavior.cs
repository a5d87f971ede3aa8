/*
 * Mirrors the ListView's selection into the SelectedRequests collection of the
 * SimulatorPlayerViewModel found in the list's DataContext. Each newly selected item is added and
 * each deselected one removed as SelectionChanged fires. The handler is hooked on attach and
 * unhooked on detach.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;
using MPReplay.Business;
using MPSimulator.ViewModels;

namespace MPSimulator.Behaviors
{
    /// <summary>
    /// Behavior permettant de lier la propriété IsSelected des éléments d'une liste de commande du SimulatorPlayerViewModel avec l'élément correspondant dans le listview de commandes.
    /// </summary>
    public class ListViewSimulatorCommandSelectionChangeBehavior : Behavior<ListView>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject == null || AssociatedObject.Items == null)
                return;
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }

        /// <summary>
        /// Does nothing unless the DataContext is a SimulatorPlayerViewModel with a non-null
        /// SelectedRequests; each added and removed item is cast to IReaderRequest by the foreach.
        /// </summary>
        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AssociatedObject == null)
                return;
            var vm = AssociatedObject.DataContext as SimulatorPlayerViewModel;
            if (vm == null)
                return;
            if (vm.SelectedRequests == null)
                return;
            foreach (IReaderRequest req in e.AddedItems)
                vm.SelectedRequests.Add(req);
            foreach (IReaderRequest req in e.RemovedItems)
                vm.SelectedRequests.Remove(req);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Uses the same null check as OnAttached, so the unhook happens under the same
            // conditions as the hook.
            if (AssociatedObject == null || AssociatedObject.Items == null)
                return;
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
        }
    }
}
