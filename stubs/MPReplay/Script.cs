// Stand-in for MPScript's script (MPScript.BusinessObjects.CScript) and the replay library's ScriptConverter
// (MPReplay.Business): a scenario as script commands, saved as a text ".mpscript"; a setup's waveshape script.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alphaleonis.Win32.Filesystem;
using MPReplay.Business;
using MPReplay.Enums;
using MPScript.BusinessObjects;
using MPSDK;
using MPSDK.SignalGeneration;

namespace MPScript.BusinessObjects
{
    /// <summary>One exchange of a script. Reader mode: Send is the reader's frame, Expect the card's answer.
    /// Card mode (the coupler plays the card): Expect is the reader's frame, Send the card's answer.</summary>
    public class CScriptCommand
    {
        private string _send = string.Empty;
        private string _expect = string.Empty;
        private int _expectedErrorCode;
        private long _timeout;
        private long _fdt;
        private string _comment = string.Empty;

        public string Send { get { return _send; } set { _send = value; } }
        public string Expect { get { return _expect; } set { _expect = value; } }
        /// <summary>The exchange's expected return code (see MPSDK.ICoupler.Exchange).</summary>
        public int ExpectedErrorCode { get { return _expectedErrorCode; } set { _expectedErrorCode = value; } }
        /// <summary>Timeout in ms.</summary>
        public long Timeout { get { return _timeout; } set { _timeout = value; } }
        /// <summary>Frame delay time in ns (0 when not asked).</summary>
        public long Fdt { get { return _fdt; } set { _fdt = value; } }
        public string Comment { get { return _comment; } set { _comment = value; } }
    }

    /// <summary>A generated script: its settings, timings, optional waveshape and field, and its commands.</summary>
    public class CScript
    {
        private bool _emulateCard;
        private int _expectedErrorCode;
        private long _timeout;
        private bool _launchSpy;
        private bool _useDynamicUid;
        private bool _useDeterministicMode;
        private bool _emvDecoding;
        private ScenarioTimingsReader _timingsReader;
        private ScenarioTimingsCard _timingsCard;
        private WaveShapeReturn _waveshape;
        private double? _rfField;
        private List<CScriptCommand> _commands = new List<CScriptCommand>();

        public bool EmulateCard { get { return _emulateCard; } set { _emulateCard = value; } }
        public int ExpectedErrorCode { get { return _expectedErrorCode; } set { _expectedErrorCode = value; } }
        public long Timeout { get { return _timeout; } set { _timeout = value; } }
        public bool LaunchSpy { get { return _launchSpy; } set { _launchSpy = value; } }
        public bool UseDynamicUid { get { return _useDynamicUid; } set { _useDynamicUid = value; } }
        public bool UseDeterministicMode { get { return _useDeterministicMode; } set { _useDeterministicMode = value; } }
        public bool EmvDecoding { get { return _emvDecoding; } set { _emvDecoding = value; } }
        public ScenarioTimingsReader TimingsReader { get { return _timingsReader; } set { _timingsReader = value; } }
        public ScenarioTimingsCard TimingsCard { get { return _timingsCard; } set { _timingsCard = value; } }
        public WaveShapeReturn Waveshape { get { return _waveshape; } set { _waveshape = value; } }
        public double? RfField { get { return _rfField; } set { _rfField = value; } }
        public List<CScriptCommand> Commands { get { return _commands; } set { _commands = value; } }
    }
}

namespace MPReplay.Business
{
    /// <summary>Builds a script from a scenario (or a setup's waveshape) and saves it as text.</summary>
    public class ScriptConverter
    {
        /// <summary>Return code of an exchange that got no answer (contract of ICoupler.Exchange).</summary>
        internal const int NoAnswerCode = 1;

        private static ICoupler _coupler;
        private readonly bool _emulateCard;
        private readonly bool _useDynamicUid;
        private readonly bool _useDeterministicMode;
        private readonly int _expectedErrorCode;
        private readonly bool _addFdt;
        private readonly bool _emvDecoding;
        private CScript _generatedScript;

        public ScriptConverter(bool emulateCard, bool useDynamicUid, bool useDeterministicMode, int expectedErrorCode,
            bool addFdt, bool emvDecoding, ScriptGenerationLanguage language)
        {
            _emulateCard = emulateCard;
            _useDynamicUid = useDynamicUid;
            _useDeterministicMode = useDeterministicMode;
            _expectedErrorCode = expectedErrorCode;
            _addFdt = addFdt;
            _emvDecoding = emvDecoding;
        }

        /// <summary>The coupler the scripts are meant for (its type is named in the saved script).</summary>
        public static ICoupler Coupler { get { return _coupler; } set { _coupler = value; } }

        public CScript GeneratedScript { get { return _generatedScript; } }

        /// <summary>One command a request, in the scenario's order. In reader mode with expected code 0, a
        /// request the card did not answer expects the no-answer code.</summary>
        public void CreateScript(Scenario scenario, int timeout, bool launchSpy)
        {
            CScript script = NewScript(timeout, launchSpy);
            script.TimingsReader = scenario.TimingsReader;
            script.TimingsCard = scenario.TimingsCard;
            script.Waveshape = scenario.WaveformInfo;
            long fdt = !_addFdt ? 0 : _emulateCard ? scenario.TimingsCard.FdtPcd : scenario.TimingsReader.FdtPcd;
            foreach (IReaderRequest request in scenario.Requests)
            {
                bool unanswered = !_emulateCard && _expectedErrorCode == 0 && string.IsNullOrEmpty(request.ExpectedAnswer);
                script.Commands.Add(new CScriptCommand
                {
                    Send = _emulateCard ? request.ExpectedAnswer : request.Frame,
                    Expect = _emulateCard ? request.Frame : request.ExpectedAnswer,
                    ExpectedErrorCode = unanswered ? NoAnswerCode : _expectedErrorCode,
                    Timeout = timeout,
                    Fdt = fdt,
                    Comment = request.Comment
                });
            }
            _generatedScript = script;
        }

        /// <summary>A script with no exchange that loads the setup's waveshape and field.</summary>
        public void CreateWaveFormScript(Setup setup)
        {
            CScript script = NewScript(0, false);
            WaveShapeReturnConfiguration shape = setup.WaveshapeReturnConfiguration;
            if (shape != null)
            {
                script.Waveshape = new WaveShapeReturn
                {
                    PauseTime = shape.PauseTime,
                    SignalSamplingRate = shape.SignalSamplingRate,
                    FallingEdge = new List<int>(shape.FallingEdge ?? new List<int>()),
                    RisingEdge = new List<int>(shape.RisingEdge ?? new List<int>())
                };
            }
            script.RfField = setup.RfField;
            _generatedScript = script;
        }

        /// <summary>Writes the generated script: line 1 "MPSCRIPT 1", then "#" header lines (settings, timeout),
        /// then one command a line: "NAME key=value ...", numbers in invariant culture.</summary>
        public void SaveScript(FileInfo file, long timeout)
        {
            CScript s = _generatedScript;
            if (s == null)
            {
                throw new InvalidOperationException("No script generated");
            }
            var lines = new List<string> { "MPSCRIPT 1" };
            lines.Add(Line("# mode={0} timeout={1} expected_error={2} launch_spy={3} dynamic_uid={4} deterministic={5} emv_decoding={6}",
                s.EmulateCard ? "CARD" : "READER", timeout, s.ExpectedErrorCode, s.LaunchSpy, s.UseDynamicUid, s.UseDeterministicMode, s.EmvDecoding));
            if (_coupler != null)
            {
                lines.Add(Line("# coupler={0}", _coupler.GetType().Name));
            }
            if (s.TimingsReader != null)
            {
                ScenarioTimingsReader r = s.TimingsReader;
                lines.Add(Line("TIMINGS_READER fdt={0} fwt={1} guard_time={2} sof_low={3} sof_high={4} eof={5} egt={6}",
                    r.FdtPcd, r.Fwt, r.GuardTime, r.SofLow, r.SofHigh, r.Eof, r.Egt));
            }
            if (s.TimingsCard != null)
            {
                ScenarioTimingsCard c = s.TimingsCard;
                lines.Add(Line("TIMINGS_CARD fdt={0} sof_low={1} sof_high={2} eof={3} egt={4} tr0={5} tr1={6}",
                    c.FdtPcd, c.SofLow, c.SofHigh, c.Eof, c.Egt, c.TR0, c.TR1));
            }
            if (s.RfField.HasValue)
            {
                lines.Add(Line("FIELD value={0}", s.RfField.Value));
            }
            if (s.Waveshape != null)
            {
                lines.Add(Line("WAVESHAPE sampling_rate={0} pause_time={1} falling_edge={2} rising_edge={3}", s.Waveshape.SignalSamplingRate,
                    s.Waveshape.PauseTime, Join(s.Waveshape.FallingEdge), Join(s.Waveshape.RisingEdge)));
            }
            foreach (CScriptCommand command in s.Commands)
            {
                if (!string.IsNullOrEmpty(command.Comment))
                {
                    lines.Add("# " + command.Comment.Replace('\r', ' ').Replace('\n', ' '));
                }
                lines.Add(Line("EXCHANGE send={0} expect={1} code={2} timeout={3} fdt={4}", Hex(command.Send), Hex(command.Expect),
                    command.ExpectedErrorCode, command.Timeout, command.Fdt));
            }
            System.IO.File.WriteAllLines(file.FullName, lines);
        }

        private CScript NewScript(long timeout, bool launchSpy)
        {
            return new CScript
            {
                EmulateCard = _emulateCard,
                ExpectedErrorCode = _expectedErrorCode,
                Timeout = timeout,
                LaunchSpy = launchSpy,
                UseDynamicUid = _useDynamicUid,
                UseDeterministicMode = _useDeterministicMode,
                EmvDecoding = _emvDecoding
            };
        }

        private static string Line(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static string Hex(string frame)
        {
            string hex = HexTools.Format(HexTools.Parse(frame), string.Empty);
            return hex.Length == 0 ? "-" : hex;
        }

        private static string Join(List<int> values)
        {
            return values == null || values.Count == 0 ? "-" : string.Join(";", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
