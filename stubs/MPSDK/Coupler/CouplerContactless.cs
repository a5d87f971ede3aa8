// Stand-in for the instrument SDK MPSDK (MPSDK.Coupler.CouplerType): the contactless coupler, here a virtual one that
// answers reader frames from a table its creator fills and holds no licence.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using MPSDK.MPCom.Enumeration;
using MPSDK.Protocol;
using MPSDK.Protocol.Simulator.Contactless;
using MPSDK.Scope.Burst;

namespace MPSDK.Coupler.CouplerType
{
    /// <summary>
    /// The measurements a coupler offers.
    /// </summary>
    public class CMeasurementFeature
    {
        private readonly bool _advancedAnalogMeasurementAvailable;

        public CMeasurementFeature(bool advancedAnalogMeasurementAvailable)
        {
            _advancedAnalogMeasurementAvailable = advancedAnalogMeasurementAvailable;
        }

        public bool AdvancedAnalogMeasurementAvailable
        {
            get { return _advancedAnalogMeasurementAvailable; }
        }
    }

    /// <summary>
    /// A contactless coupler, connected once created. In reader mode it answers each frame from AnswerTable; a frame
    /// not in the table gets no answer. It holds no licence, so card mode is refused. Its protocol and scope interfaces
    /// share its RF state.
    /// </summary>
    public abstract class CouplerContactless : ICoupler
    {
        private readonly object _sync = new object();
        private bool _abortRequested;
        private Dictionary<string, string> _answerTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CMeasurementFeature _measurementFeatureSupported;
        private readonly RfFrontEnd _frontEnd = new RfFrontEnd();
        private readonly CContactlessSimulator _simulator;
        private readonly IR14443 _iso14443;
        private readonly IRMisc _misc;
        private readonly TCL3BurstClMeasure _burstMeasure;

        protected CouplerContactless(bool advancedAnalogMeasurementAvailable)
        {
            _measurementFeatureSupported = new CMeasurementFeature(advancedAnalogMeasurementAvailable);
            _simulator = new CContactlessSimulator(this);
            _iso14443 = new IR14443(this);
            _misc = new IRMisc(this);
            _burstMeasure = new TCL3BurstClMeasure(this);
        }

        /// <summary>
        /// Reader frame as upper-case hex without spaces -> the card's answer, same form.
        /// </summary>
        public Dictionary<string, string> AnswerTable
        {
            get { return _answerTable; }
            set { _answerTable = value; }
        }

        public bool IsVirtual
        {
            get { return false; }
        }

        public CMeasurementFeature MeasurementFeatureSupported
        {
            get { return _measurementFeatureSupported; }
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public bool IsPluginSimulatorEnable
        {
            get { return true; }
        }

        internal RfFrontEnd FrontEnd
        {
            get { return _frontEnd; }
        }

        /// <summary>
        /// The coupler behind an interface, which must be one of these couplers.
        /// </summary>
        internal static CouplerContactless From(ICoupler coupler)
        {
            var contactless = coupler as CouplerContactless;
            if (contactless == null)
            {
                throw new ArgumentException("A contactless coupler is needed", "coupler");
            }
            return contactless;
        }

        public List<CLicense> GetLicenses()
        {
            return new List<CLicense>();
        }

        public void Abort()
        {
            lock (_sync)
            {
                _abortRequested = true;
                Monitor.PulseAll(_sync);
            }
        }

        public object GetProtocolInterface(EProtocolInterface protocolInterface)
        {
            switch (protocolInterface)
            {
                case EProtocolInterface.Simulator_ContactLess:
                    return _simulator;
                case EProtocolInterface.NTAG_ISO14443:
                    return _iso14443;
                case EProtocolInterface.READER_MISC:
                    return _misc;
                default:
                    throw new ArgumentOutOfRangeException("protocolInterface");
            }
        }

        public object GetScopeInterface(EScopeInterface scopeInterface)
        {
            if (scopeInterface != EScopeInterface.SCOPE_TCL3_BURST_CL_MEASURE)
            {
                throw new ArgumentOutOfRangeException("scopeInterface");
            }
            return _burstMeasure;
        }

        public int Exchange(bool cardMode, byte[] pcdFrame, byte[] piccFrame, long timeout, out byte[] received)
        {
            received = null;
            lock (_sync)
            {
                // Abort ends the exchange under way only: one asked for between exchanges is dropped here.
                _abortRequested = false;
                if (cardMode)
                {
                    return 2;
                }
                string answer;
                if (_answerTable.TryGetValue(Hex.ToHex(pcdFrame), out answer))
                {
                    received = Hex.ToBytes(answer);
                    return 0;
                }
                // No card answers: wait out the timeout, unless Abort comes first.
                Stopwatch watch = Stopwatch.StartNew();
                while (!_abortRequested && watch.ElapsedMilliseconds < timeout)
                {
                    Monitor.Wait(_sync, TimeSpan.FromMilliseconds(timeout - watch.ElapsedMilliseconds));
                }
                return _abortRequested ? 3 : 1;
            }
        }
    }

    /// <summary>
    /// A TCL3 coupler: advanced analogue measurement available.
    /// </summary>
    public class CTCL3 : CouplerContactless
    {
        public CTCL3()
            : base(true)
        {
        }
    }

    /// <summary>
    /// Frames as hex text.
    /// </summary>
    internal static class Hex
    {
        internal static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        /// <summary>
        /// Bytes of a hex text; spaces are ignored. Throws FormatException for an odd count of digits or a non-hex digit.
        /// </summary>
        internal static byte[] ToBytes(string hex)
        {
            string digits = (hex ?? string.Empty).Replace(" ", string.Empty);
            if (digits.Length % 2 != 0)
            {
                throw new FormatException(string.Format("Odd count of hex digits: {0}", hex));
            }
            var bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(digits.Substring(2 * i, 2), 16);
            }
            return bytes;
        }
    }
}
