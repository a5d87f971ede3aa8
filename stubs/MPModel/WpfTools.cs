// Stand-in for the host program's library MPModel (MPModel.Tools.Wpf): modal message boxes and modal dialogs
// owned by the application's main window.
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MPModel.Enums;
using MPModel.Messages;

namespace MPModel.Tools.Wpf
{
    /// <summary>
    /// Modal message boxes, shown on the UI thread.
    /// </summary>
    public static class MessageBoxTools
    {
        /// <summary>
        /// Shows a modal message box owned by the main window (when it is on the UI thread) and returns the button
        /// pressed.
        /// </summary>
        public static MessageBoxResult ShowModal(string text, string caption = "", EModalMessageBoxButton button = EModalMessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None)
        {
            MessageBoxResult result = MessageBoxResult.None;
            CrossThreadUtility.InvokeAction(() =>
            {
                Window owner = ModalDialogTools.Owner();
                result = owner != null
                    ? MessageBox.Show(owner, text, caption, (MessageBoxButton)button, image)
                    : MessageBox.Show(text, caption, (MessageBoxButton)button, image);
            });
            return result;
        }
    }

    /// <summary>
    /// Modal dialogs.
    /// </summary>
    public static class ModalDialogTools
    {
        /// <summary>
        /// Shows the view in a modal window owned by the main window (the view itself when it is a window) until it is
        /// closed or a CloseModalDialogMessage is sent through Messenger.Default; returns the window's DialogResult.
        /// </summary>
        public static bool? ShowModal(FrameworkElement view)
        {
            Window window = view as Window;
            if (window == null)
            {
                window = new Window
                {
                    Content = view,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
            }
            Window owner = Owner();
            if (owner != null && owner != window)
            {
                window.Owner = owner;
            }
            Messenger.Default.Register<CloseModalDialogMessage>(window, m => window.Close(), true);
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                Messenger.Default.Unregister<CloseModalDialogMessage>(window);
            }
        }

        /// <summary>The main window when it is shown and belongs to the calling thread, else null.</summary>
        internal static Window Owner()
        {
            Application application = Application.Current;
            Window main = application != null && application.CheckAccess() ? application.MainWindow : null;
            return main != null && main.IsLoaded ? main : null;
        }
    }
}
