// Stand-in for the host program's library MPModel (MPModel.Messages, MPModel.Messages.Common, MPModel.Enums): the
// messages the plug-in sends the host through MVVM Light's Messenger, and the host's enums.
using Alphaleonis.Win32.Filesystem;

namespace MPModel.Messages
{
    /// <summary>
    /// A text for the remote client driving the host.
    /// </summary>
    public class SendToClientMessage
    {
        private readonly string _text;

        public SendToClientMessage(string text)
        {
            _text = text;
        }

        public string Text { get { return _text; } }
    }

    /// <summary>
    /// Closes the modal dialog shown by ModalDialogTools.ShowModal.
    /// </summary>
    public class CloseModalDialogMessage
    {
    }
}

namespace MPModel.Messages.Common
{
    /// <summary>
    /// Asks the host to open a file (e.g. a script just saved) in the plug-in that handles it.
    /// </summary>
    public class OpenFileMessage
    {
        private readonly FileInfo _file;

        public OpenFileMessage(FileInfo file)
        {
            _file = file;
        }

        public FileInfo File { get { return _file; } }
    }
}

namespace MPModel.Enums
{
    /// <summary>
    /// The buttons of a modal message box; the values are those of System.Windows.MessageBoxButton.
    /// </summary>
    public enum EModalMessageBoxButton
    {
        OK = 0,
        YesNoCancel = 3,
        YesNo = 4,
        p_mmbb_OK = OK
    }
}
