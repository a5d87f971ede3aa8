// Stand-in for the host program's library MPModel (MPModel.Tools.Wpf): runs actions on the UI thread. Names no
// PresentationFramework type, so it also runs under Mono.
using System;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;

namespace MPModel.Tools.Wpf
{
    /// <summary>
    /// Runs actions on the UI thread.
    /// </summary>
    public static class CrossThreadUtility
    {
        /// <summary>
        /// Runs the action on DispatcherHelper.UIDispatcher and waits for it; runs it inline when there is no UI
        /// dispatcher or when already on it.
        /// </summary>
        public static void InvokeAction(Action action)
        {
            Dispatcher dispatcher = DispatcherHelper.UIDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }
            dispatcher.Invoke(DispatcherPriority.Normal, action);
        }
    }
}
