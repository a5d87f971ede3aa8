// Stand-in for the replay library MPReplay (MPReplay.Replayers): replays a script's commands on the coupler through
// MPSDK.ICoupler.Exchange, loop after loop, and writes the exchanges to a spy trace when asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MPReplay.Business;
using MPReplay.Business.Replayers;
using MPScript.BusinessObjects;
using MPSDK;

namespace MPReplay.Replayers
{
    /// <summary>A script replayer.</summary>
    public interface IReplayer
    {
        event EventHandler<CommandExecutedEventArgs> CommandExecuted;
        event EventHandler<TextMessageAvailableEventArgs> TextMessageAvailable;
        event EventHandler<TextMessageAvailableEventArgs> TextMessageError;

        /// <summary>Runs the script; returns one result a loop run.</summary>
        ExecutionResult[] ExecuteScriptNative(CScript script, CancellationToken token, bool stopOnError, string spyFilename);
    }

    /// <summary>Runs each command as one coupler exchange. A command passes when the return code is the one
    /// expected and, for code 0 in reader mode, the answer is the one expected.</summary>
    public class LowLevelReplayer : IReplayer
    {
        private readonly ICoupler _coupler;
        private readonly bool _emulateCard;
        private readonly long _executionTimeout;
        private readonly int _repeatCount;
        private readonly bool _reportExchanges;

        /// <param name="coupler">The coupler; null throws.</param>
        /// <param name="emulateCard">Card mode (must match the script's).</param>
        /// <param name="executionTimeout">Timeout in ms for the commands that carry none.</param>
        /// <param name="repeatCount">Loops to run (at least one).</param>
        /// <param name="reportExchanges">Raise TextMessageAvailable for each exchange.</param>
        public LowLevelReplayer(ICoupler coupler, bool emulateCard, long executionTimeout, int repeatCount, bool reportExchanges)
        {
            if (coupler == null)
            {
                throw new ArgumentNullException("coupler", "No coupler connected");
            }
            _coupler = coupler;
            _emulateCard = emulateCard;
            _executionTimeout = executionTimeout;
            _repeatCount = Math.Max(1, repeatCount);
            _reportExchanges = reportExchanges;
        }

        public event EventHandler<CommandExecutedEventArgs> CommandExecuted;
        public event EventHandler<TextMessageAvailableEventArgs> TextMessageAvailable;
        public event EventHandler<TextMessageAvailableEventArgs> TextMessageError;

        /// <summary>Stops when the token is cancelled and, with stopOnError, at the first failed command.</summary>
        public ExecutionResult[] ExecuteScriptNative(CScript script, CancellationToken token, bool stopOnError, string spyFilename)
        {
            if (script.EmulateCard != _emulateCard)
            {
                throw new InvalidOperationException("The script and the replayer are not in the same mode (reader or card)");
            }
            var results = new List<ExecutionResult>();
            StreamWriter spy = string.IsNullOrEmpty(spyFilename) ? null : new StreamWriter(spyFilename, false);
            try
            {
                bool stop = false;
                int count = script.Commands.Count;
                for (int loop = 0; loop < _repeatCount && !stop; loop++)
                {
                    var result = new ExecutionResult { ResultId = loop, Result = true, ExecutionStart = DateTime.Now };
                    for (int i = 0; i < count && !stop; i++)
                    {
                        if (token.IsCancellationRequested)
                        {
                            Fail(result, new OperationCanceledException("Replay cancelled"));
                            stop = true;
                            break;
                        }
                        string error = Execute(script.Commands[i], i + 1, spy);
                        Exception failure = error == null ? null : new Exception(error);
                        Fail(result, failure);
                        // The command ran: a wrong or missing answer is told once, by TextMessageError.
                        Raise(CommandExecuted, new CommandExecutedEventArgs(i + 1, count, loop + 1, _repeatCount, true, null));
                        stop = failure != null && stopOnError;
                    }
                    result.ExecutionEnd = DateTime.Now;
                    results.Add(result);
                }
            }
            finally
            {
                if (spy != null)
                {
                    spy.Dispose();
                }
            }
            return results.ToArray();
        }

        /// <summary>One exchange; returns null when the command passed, else what went wrong.</summary>
        private string Execute(CScriptCommand command, int number, StreamWriter spy)
        {
            byte[] send = HexTools.Parse(command.Send);
            byte[] expect = HexTools.Parse(command.Expect);
            long timeout = command.Timeout > 0 ? command.Timeout : _executionTimeout;
            byte[] received;
            int code = _emulateCard
                ? _coupler.Exchange(true, expect, send, timeout, out received)
                : _coupler.Exchange(false, send, null, timeout, out received);
            byte[] pcd = _emulateCard ? expect : send;
            byte[] picc = _emulateCard ? (code == 0 && send.Length > 0 ? send : null) : received;
            string pcdLine = string.Format("---> {0}", HexTools.Format(pcd, " "));
            string piccLine = picc != null && picc.Length > 0 ? string.Format("<-- {0}", HexTools.Format(picc, " ")) : null;
            string exchange = piccLine == null ? pcdLine : pcdLine + " " + piccLine;
            if (spy != null && (code == 0 || code == ScriptConverter.NoAnswerCode))
            {
                spy.WriteLine(pcdLine);
                if (piccLine != null)
                {
                    spy.WriteLine(piccLine);
                }
            }
            if (_reportExchanges)
            {
                Raise(TextMessageAvailable, new TextMessageAvailableEventArgs(exchange));
            }
            string error = null;
            if (code != command.ExpectedErrorCode)
            {
                error = string.Format("Command {0} ({1}): return code {2} ({3}), expected {4}", number, exchange, code, Describe(code), command.ExpectedErrorCode);
            }
            else if (code == 0 && !_emulateCard && !expect.SequenceEqual(received ?? new byte[0]))
            {
                error = string.Format("Command {0}: expected <-- {1}, received <-- {2}", number, HexTools.Format(expect, " "), HexTools.Format(received, " "));
            }
            if (error != null)
            {
                Raise(TextMessageError, new TextMessageAvailableEventArgs(error));
            }
            return error;
        }

        private static string Describe(int code)
        {
            switch (code)
            {
                case 0:
                    return "answered";
                case 1:
                    return "no answer";
                case 2:
                    return "card emulation refused: no simulator licence";
                case 3:
                    return "aborted";
                default:
                    return "error";
            }
        }

        private static void Fail(ExecutionResult result, Exception error)
        {
            if (error != null && result.Result)
            {
                result.Result = false;
                result.Error = error;
            }
        }

        private void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
