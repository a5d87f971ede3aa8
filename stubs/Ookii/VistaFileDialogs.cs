// Stand-in for the Ookii.Dialogs.Wpf package: the open and save file dialogs, handing on to WPF's
// Microsoft.Win32.OpenFileDialog and SaveFileDialog.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>
    /// What the open and save dialogs share; the settings go to the wrapped WPF dialog.
    /// </summary>
    public abstract class VistaFileDialog
    {
        private readonly FileDialog _dialog;

        protected VistaFileDialog(FileDialog dialog)
        {
            _dialog = dialog;
        }

        public bool AddExtension { get { return _dialog.AddExtension; } set { _dialog.AddExtension = value; } }
        public bool CheckFileExists { get { return _dialog.CheckFileExists; } set { _dialog.CheckFileExists = value; } }
        public string DefaultExt { get { return _dialog.DefaultExt; } set { _dialog.DefaultExt = value; } }
        public bool DereferenceLinks { get { return _dialog.DereferenceLinks; } set { _dialog.DereferenceLinks = value; } }
        public string FileName { get { return _dialog.FileName; } set { _dialog.FileName = value; } }
        public string Filter { get { return _dialog.Filter; } set { _dialog.Filter = value; } }
        public int FilterIndex { get { return _dialog.FilterIndex; } set { _dialog.FilterIndex = value; } }
        public string InitialDirectory { get { return _dialog.InitialDirectory; } set { _dialog.InitialDirectory = value; } }
        public string Title { get { return _dialog.Title; } set { _dialog.Title = value; } }
        public bool ValidateNames { get { return _dialog.ValidateNames; } set { _dialog.ValidateNames = value; } }

        /// <summary>Shows the dialog; true when the user chose a file (then in FileName).</summary>
        public bool? ShowDialog()
        {
            return _dialog.ShowDialog();
        }
    }

    /// <summary>
    /// A dialog choosing a file to open.
    /// </summary>
    public class VistaOpenFileDialog : VistaFileDialog
    {
        private readonly OpenFileDialog _open;

        public VistaOpenFileDialog() : this(new OpenFileDialog())
        {
        }

        private VistaOpenFileDialog(OpenFileDialog dialog) : base(dialog)
        {
            _open = dialog;
        }

        public bool Multiselect { get { return _open.Multiselect; } set { _open.Multiselect = value; } }
    }

    /// <summary>
    /// A dialog choosing a file to save to.
    /// </summary>
    public class VistaSaveFileDialog : VistaFileDialog
    {
        private readonly SaveFileDialog _save;

        public VistaSaveFileDialog() : this(new SaveFileDialog())
        {
        }

        private VistaSaveFileDialog(SaveFileDialog dialog) : base(dialog)
        {
            _save = dialog;
        }

        public bool OverwritePrompt { get { return _save.OverwritePrompt; } set { _save.OverwritePrompt = value; } }
    }
}
