// Stand-in for the replay library MPReplay (with DecodeUtils.Events and MPScript.Annotations): enums, event args,
// log messages, execution results, the trace event and the simulator parameters interface.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Alphaleonis.Win32.Filesystem;
using DecodeUtils.Events;
using MPReplay.Enums;

namespace MPReplay.Enums
{
    /// <summary>Severity of a replayer log message.</summary>
    public enum LogMessageSeverity
    {
        Info,
        Warning,
        Error,
        Fatal
    }

    /// <summary>Language a script is generated in.</summary>
    public enum ScriptGenerationLanguage
    {
        MPScript
    }
}

namespace MPScript.Annotations
{
    /// <summary>Marks a symbol used through reflection (e.g. created by the IoC container).</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}

namespace DecodeUtils.Events
{
    /// <summary>One decoded trace event: a reader (PCD) frame, the card (PICC) answer (null when none came) and
    /// the interpreter's annotations read from the trace's "|->" lines.</summary>
    public class CEventBase
    {
        private byte[] _pcdFrame;
        private byte[] _piccFrame;
        private List<string> _annotations = new List<string>();

        public byte[] PcdFrame { get { return _pcdFrame; } set { _pcdFrame = value; } }
        public byte[] PiccFrame { get { return _piccFrame; } set { _piccFrame = value; } }
        public List<string> Annotations { get { return _annotations; } set { _annotations = value; } }
    }
}

namespace MPReplay.Business
{
    /// <summary>Hex helpers shared by the replay stand-ins ("93 20" or "9320" in, upper case out).</summary>
    internal static class HexTools
    {
        /// <summary>Parses hex bytes, spaces allowed; null or blank gives an empty array.</summary>
        public static byte[] Parse(string text)
        {
            string digits = (text ?? string.Empty).Replace(" ", string.Empty).Replace("\t", string.Empty);
            if (digits.Length % 2 != 0)
            {
                throw new FormatException(string.Format("'{0}' is not a whole number of hex bytes", text));
            }
            var bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(digits.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    throw new FormatException(string.Format("'{0}' is not hex", text));
                }
            }
            return bytes;
        }

        public static string Format(byte[] data, string separator)
        {
            if (data == null)
            {
                return string.Empty;
            }
            var builder = new StringBuilder();
            foreach (byte b in data)
            {
                if (builder.Length > 0)
                {
                    builder.Append(separator);
                }
                builder.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }

        public static string Normalize(string text)
        {
            return Format(Parse(text), " ");
        }
    }

    /// <summary>A replayer log line.</summary>
    public class ReplayerLogMessage
    {
        private readonly LogMessageSeverity _severity;
        private readonly string _message;

        public ReplayerLogMessage(LogMessageSeverity severity, string message)
        {
            _severity = severity;
            _message = message;
        }

        public LogMessageSeverity Severity { get { return _severity; } }
        public string Message { get { return _message; } }

        public static ReplayerLogMessage GetLogMessage(LogMessageSeverity severity, string message)
        {
            return new ReplayerLogMessage(severity, message);
        }

        public static ReplayerLogMessage GetInfoLogMessage(string message)
        {
            return new ReplayerLogMessage(LogMessageSeverity.Info, message);
        }

        public static ReplayerLogMessage GetWarningLogMessage(string message)
        {
            return new ReplayerLogMessage(LogMessageSeverity.Warning, message);
        }

        public static ReplayerLogMessage GetErrorLogMessage(string message)
        {
            return new ReplayerLogMessage(LogMessageSeverity.Error, message);
        }

        public static ReplayerLogMessage GetFatalLogMessage(string message)
        {
            return new ReplayerLogMessage(LogMessageSeverity.Fatal, message);
        }
    }

    /// <summary>Progress report carrying a typed value.</summary>
    public class ProgressChangedEventArgs<T> : EventArgs
    {
        private readonly int _progressPercentage;
        private readonly T _value;
        private readonly object _userState;

        public ProgressChangedEventArgs(int progressPercentage, T value, object userState)
        {
            _progressPercentage = progressPercentage;
            _value = value;
            _userState = userState;
        }

        public int ProgressPercentage { get { return _progressPercentage; } }
        public T Value { get { return _value; } }
        public object UserState { get { return _userState; } }
    }

    /// <summary>End of a trace conversion: the events read (empty on failure), the mode, the outcome.</summary>
    public class ConversionTerminatedEventArgs : EventArgs
    {
        private readonly CEventBase[] _requests;
        private readonly bool _napaMode;
        private readonly Exception _lastError;

        public ConversionTerminatedEventArgs(CEventBase[] requests, bool napaMode, Exception lastError)
        {
            _requests = requests;
            _napaMode = napaMode;
            _lastError = lastError;
        }

        public CEventBase[] Requests { get { return _requests; } }
        public bool NapaMode { get { return _napaMode; } }
        public bool Result { get { return _lastError == null; } }
        public Exception LastError { get { return _lastError; } }
    }

    /// <summary>Asks for a scenario file to be loaded.</summary>
    public class LoadScenarioEventArgs : EventArgs
    {
        private readonly FileInfo _loadFileInfo;

        public LoadScenarioEventArgs(FileInfo loadFileInfo)
        {
            _loadFileInfo = loadFileInfo;
        }

        public FileInfo LoadFileInfo { get { return _loadFileInfo; } }
    }

    /// <summary>Outcome of one loop of a replay.</summary>
    public class ExecutionResult
    {
        private int _resultId;
        private bool _result;
        private Exception _error;
        private DateTime _executionStart;
        private DateTime _executionEnd;

        public int ResultId { get { return _resultId; } set { _resultId = value; } }
        public bool Result { get { return _result; } set { _result = value; } }
        /// <summary>The first failure of the loop (null when it passed).</summary>
        public Exception Error { get { return _error; } set { _error = value; } }
        public DateTime ExecutionStart { get { return _executionStart; } set { _executionStart = value; } }
        public DateTime ExecutionEnd { get { return _executionEnd; } set { _executionEnd = value; } }
    }

    /// <summary>The replay options a host hands to the replay library.</summary>
    public interface ISimulatorParameters
    {
        bool EmulateCard { get; set; }
        bool UseDynamicUID { get; set; }
        bool UseDeterministicMode { get; set; }
        bool LaunchSpy { get; set; }
        bool RepeatExecution { get; set; }
        int RepeatCount { get; set; }
        long ExecutionTimeout { get; set; }
        int ExpectedErrorCode { get; set; }
        bool AddFdtToScript { get; set; }
        bool BeginFilter { get; set; }
        bool EndFilter { get; set; }
    }
}

namespace MPReplay.Business.Replayers
{
    /// <summary>One script command done: 1-based indexes with their totals, and its outcome.</summary>
    public class CommandExecutedEventArgs : EventArgs
    {
        private readonly int _currentCommandIndex;
        private readonly int _totalCommandCount;
        private readonly int _currentLoopIndex;
        private readonly int _totalLoopCount;
        private readonly bool _result;
        private readonly Exception _error;

        public CommandExecutedEventArgs(int currentCommandIndex, int totalCommandCount, int currentLoopIndex, int totalLoopCount, bool result, Exception error)
        {
            _currentCommandIndex = currentCommandIndex;
            _totalCommandCount = totalCommandCount;
            _currentLoopIndex = currentLoopIndex;
            _totalLoopCount = totalLoopCount;
            _result = result;
            _error = error;
        }

        public int CurrentCommandIndex { get { return _currentCommandIndex; } }
        public int TotalCommandCount { get { return _totalCommandCount; } }
        public int CurrentLoopIndex { get { return _currentLoopIndex; } }
        public int TotalLoopCount { get { return _totalLoopCount; } }
        public bool Result { get { return _result; } }
        public Exception Error { get { return _error; } }
    }

    /// <summary>A text line from the replayer.</summary>
    public class TextMessageAvailableEventArgs : EventArgs
    {
        private readonly string _message;

        public TextMessageAvailableEventArgs(string message)
        {
            _message = message;
        }

        public string Message { get { return _message; } }
    }
}
