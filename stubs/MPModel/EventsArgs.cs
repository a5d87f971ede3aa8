// Stand-in for the host program's library MPModel (MPModel.EventsArgs, MPModel.EventsArgs.Plugins): the host's event arguments.
using System;
using MPSDK;

namespace MPModel.EventsArgs
{
    /// <summary>
    /// The coupler of the device just connected (null when disconnected).
    /// </summary>
    public class CouplerEventArgs : EventArgs
    {
        private ICoupler _coupler;

        public CouplerEventArgs(ICoupler coupler)
        {
            _coupler = coupler;
        }

        public ICoupler Coupler { get { return _coupler; } }
    }
}

namespace MPModel.EventsArgs.Plugins
{
    /// <summary>
    /// A plug-in state change, or a remote command (StatusLabel: the command, ObjectParameter: its parameters).
    /// </summary>
    public class PluginEventArgs : EventArgs
    {
        private string _statusLabel;
        private object _objectParameter;
        private bool _isPending;
        private string _path;

        public string StatusLabel { get { return _statusLabel; } set { _statusLabel = value; } }
        public object ObjectParameter { get { return _objectParameter; } set { _objectParameter = value; } }
        /// <summary>True while a capture is still under way.</summary>
        public bool IsPending { get { return _isPending; } set { _isPending = value; } }
        /// <summary>The file the state refers to (e.g. the spy's trace).</summary>
        public string Path { get { return _path; } set { _path = value; } }
    }

    /// <summary>
    /// Asks the host to enable or disable the plug-in.
    /// </summary>
    public class EnablePluginEventArgs : EventArgs
    {
        private readonly bool _enable;

        public EnablePluginEventArgs(bool enable)
        {
            _enable = enable;
        }

        public bool Enable { get { return _enable; } }
    }

    /// <summary>
    /// Asks the host to show (Value in percent) or hide its progress bar.
    /// </summary>
    public class ProgressBarEventArgs : EventArgs
    {
        private readonly bool _isVisible;
        private readonly double _value;

        public ProgressBarEventArgs(bool isVisible, double value)
        {
            _isVisible = isVisible;
            _value = value;
        }

        public bool IsVisible { get { return _isVisible; } }
        public double Value { get { return _value; } }
    }
}
