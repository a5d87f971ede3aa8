// Stand-in for the replay library MPReplay (MPReplay.Business.TraceConverter): reads a plain text trace (one frame a
// line: "---> HEX" reader frame, "<-- HEX" card answer, optional "|-> text" interpreter annotation) into events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using DecodeUtils.Events;

namespace MPReplay.Business
{
    /// <summary>Converts a trace file into trace events on a worker thread.</summary>
    public class TraceConverter
    {
        private static bool _noLoadInterpreter;
        private readonly FileInfo _traceFile;

        public TraceConverter(FileInfo traceFile)
        {
            _traceFile = traceFile;
        }

        /// <summary>When true the interpreter's "|->" annotation lines are skipped; when false they are read
        /// into the events' Annotations. Read when DecodeAsync is called.</summary>
        public static bool NoLoadInterpreter { get { return _noLoadInterpreter; } set { _noLoadInterpreter = value; } }

        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>Raised once at the end, from the worker thread.</summary>
        public event EventHandler<ConversionTerminatedEventArgs> ConversionTerminated;

        /// <summary>Reads the trace on a worker thread; the task ends after ConversionTerminated.</summary>
        public Task DecodeAsync(bool napaMode)
        {
            bool readAnnotations = !_noLoadInterpreter;
            return Task.Factory.StartNew(() => Decode(napaMode, readAnnotations));
        }

        private void Decode(bool napaMode, bool readAnnotations)
        {
            var events = new List<CEventBase>();
            Exception error = null;
            try
            {
                string[] lines = System.IO.File.ReadAllLines(_traceFile.FullName);
                int percent = -1;
                CEventBase current = null;
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();
                    if (line.StartsWith("--->", StringComparison.Ordinal))
                    {
                        current = new CEventBase { PcdFrame = ParseFrame(line.Substring(4), i + 1) };
                        events.Add(current);
                    }
                    else if (line.StartsWith("<--", StringComparison.Ordinal))
                    {
                        if (current == null || current.PiccFrame != null)
                        {
                            throw new FormatException(string.Format("Line {0}: answer without a reader frame: {1}", i + 1, line));
                        }
                        current.PiccFrame = ParseFrame(line.Substring(3), i + 1);
                    }
                    else if (line.StartsWith("|->", StringComparison.Ordinal))
                    {
                        if (readAnnotations && current != null)
                        {
                            current.Annotations.Add(line.Substring(3).Trim());
                        }
                    }
                    else if (line.Length > 0)
                    {
                        throw new FormatException(string.Format("Line {0} is not a frame: {1}", i + 1, line));
                    }
                    int now = (i + 1) * 100 / lines.Length;
                    if (now != percent)
                    {
                        percent = now;
                        OnProgressChanged(new ProgressChangedEventArgs(percent, null));
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
                events.Clear();
            }
            var handler = ConversionTerminated;
            if (handler != null)
            {
                handler(this, new ConversionTerminatedEventArgs(events.ToArray(), napaMode, error));
            }
        }

        private static byte[] ParseFrame(string text, int lineNumber)
        {
            byte[] frame;
            try
            {
                frame = HexTools.Parse(text);
            }
            catch (FormatException ex)
            {
                throw new FormatException(string.Format("Line {0}: {1}", lineNumber, ex.Message), ex);
            }
            if (frame.Length == 0)
            {
                throw new FormatException(string.Format("Line {0}: empty frame", lineNumber));
            }
            return frame;
        }

        private void OnProgressChanged(ProgressChangedEventArgs e)
        {
            var handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
