// Stand-in for the instrument SDK MPSDK (MPSDK.Protocol, MPSDK.Protocol.Simulator.Contactless(.Action)): the protocol
// interfaces over the virtual coupler and its card simulator, which plays the reader frames it is given.
using System;
using System.Collections.Generic;
using MPSDK.Coupler.CouplerType;
using MPSDK.MPCom.Enumeration.ContactLess;
using MPSDK.MPCom.Enumeration.ContactLess.Vicinity;
using MPSDK.Protocol.Simulator.Contactless.Action;

namespace MPSDK.Protocol
{
    /// <summary>
    /// Input impedances of the coupler's analogue input.
    /// </summary>
    public enum EAnalogInImpedance
    {
        EAnalogInImpedance_1Mohms
    }

    /// <summary>
    /// A protocol interface over one coupler.
    /// </summary>
    public abstract class CProtocol
    {
        private readonly CouplerContactless _coupler;

        internal CProtocol(ICoupler coupler)
        {
            _coupler = CouplerContactless.From(coupler);
        }

        internal CouplerContactless Coupler
        {
            get { return _coupler; }
        }
    }

    /// <summary>
    /// ISO 14443 interface.
    /// </summary>
    public class IR14443 : CProtocol
    {
        internal IR14443(ICoupler coupler)
            : base(coupler)
        {
        }

        /// <summary>
        /// Lets the simulator play the card.
        /// </summary>
        public void ActivateCardEmulation()
        {
            Coupler.FrontEnd.CardEmulation = true;
        }

        /// <summary>
        /// Activates the separate receive (capture) channel.
        /// </summary>
        public void ActivateSeparatedRx(int channel)
        {
            if (channel <= 0)
            {
                throw new ArgumentOutOfRangeException("channel");
            }
            Coupler.FrontEnd.RxOn = true;
        }
    }

    /// <summary>
    /// ISO 14443 type A reader interface.
    /// </summary>
    public class IR14443_TypeA : IR14443
    {
        internal IR14443_TypeA(ICoupler coupler)
            : base(coupler)
        {
        }
    }

    /// <summary>
    /// ISO 14443 type B reader interface.
    /// </summary>
    public class IR14443_TypeB : IR14443
    {
        internal IR14443_TypeB(ICoupler coupler)
            : base(coupler)
        {
        }
    }

    /// <summary>
    /// NFC type F reader interface.
    /// </summary>
    public class IRNfc : CProtocol
    {
        internal IRNfc(ICoupler coupler)
            : base(coupler)
        {
        }
    }

    /// <summary>
    /// ISO 15693 (vicinity) reader interface.
    /// </summary>
    public class IR15693 : CProtocol
    {
        internal IR15693(ICoupler coupler)
            : base(coupler)
        {
        }
    }

    /// <summary>
    /// The coupler's other reader settings.
    /// </summary>
    public class IRMisc : CProtocol
    {
        internal IRMisc(ICoupler coupler)
            : base(coupler)
        {
        }

        /// <summary>
        /// The virtual analogue input has this one impedance: nothing to set.
        /// </summary>
        public void SelectInputImpedanceAnalogIn(EAnalogInImpedance impedance)
        {
        }
    }
}

namespace MPSDK.Protocol.Simulator.Contactless
{
    /// <summary>
    /// The card simulator: scripts of actions (OpenSimulator, AddToSimulator) run by ExecuteSimulator on an open
    /// channel. A reader frame it plays is recorded by an armed burst capture.
    /// </summary>
    public class CContactlessSimulator : CProtocol
    {
        private readonly Dictionary<int, List<CClAction>> _scripts = new Dictionary<int, List<CClAction>>();
        private int _lastId;
        private int _channel;
        private int _nextPcdRate = -1;

        internal CContactlessSimulator(ICoupler coupler)
            : base(coupler)
        {
        }

        /// <summary>
        /// Reader data rate of the next frame played (0: 106 kbit/s, each step doubles), -1 for the card type's own.
        /// </summary>
        internal int NextPcdRate
        {
            get { return _nextPcdRate; }
            set { _nextPcdRate = value; }
        }

        /// <summary>
        /// Opens a new, empty script, to which AddToSimulator adds; returns its id.
        /// </summary>
        public int OpenSimulator()
        {
            _lastId++;
            _scripts[_lastId] = new List<CClAction>();
            return _lastId;
        }

        /// <summary>
        /// Adds an action to the script opened last.
        /// </summary>
        public void AddToSimulator(CClAction action)
        {
            if (action == null || action.Coupler != Coupler)
            {
                throw new ArgumentException("The action must be made over this coupler", "action");
            }
            Script(_lastId).Add(action);
        }

        public void OpenChannel(int channel)
        {
            if (channel <= 0)
            {
                throw new ArgumentOutOfRangeException("channel");
            }
            _channel = channel;
        }

        /// <summary>
        /// Runs the script's actions in order; the virtual card needs no wait, so timeout (ms) is never reached.
        /// </summary>
        public void ExecuteSimulator(int simuId, int timeout)
        {
            List<CClAction> script = Script(simuId);
            if (_channel == 0)
            {
                throw new InvalidOperationException("No channel open");
            }
            if (!Coupler.FrontEnd.CardEmulation)
            {
                throw new InvalidOperationException("Card emulation is not active");
            }
            _nextPcdRate = -1;
            foreach (CClAction action in script)
            {
                action.Play(this);
            }
        }

        public void CloseSimulatorAndChannel(int simuId)
        {
            Script(simuId);
            _scripts.Remove(simuId);
            _channel = 0;
        }

        private List<CClAction> Script(int simuId)
        {
            List<CClAction> script;
            if (!_scripts.TryGetValue(simuId, out script))
            {
                throw new InvalidOperationException(string.Format("No simulator {0} open", simuId));
            }
            return script;
        }
    }
}

namespace MPSDK.Protocol.Simulator.Contactless.Action
{
    /// <summary>
    /// One step of a simulator script, made over a coupler.
    /// </summary>
    public abstract class CClAction
    {
        private readonly CouplerContactless _coupler;

        protected CClAction(ICoupler coupler)
        {
            _coupler = CouplerContactless.From(coupler);
        }

        internal CouplerContactless Coupler
        {
            get { return _coupler; }
        }

        internal abstract void Play(CContactlessSimulator simulator);
    }

    /// <summary>
    /// Changes the data rates of the next exchange only: Pcd the reader's frame, Picc the card's answer.
    /// </summary>
    public class CClChangeDataRate : CClAction
    {
        private CClDataRateTx _pcd;
        private CClDataRateRx _picc;

        public CClChangeDataRate(ICoupler coupler)
            : base(coupler)
        {
        }

        public CClDataRateTx Pcd
        {
            get { return _pcd; }
            set { _pcd = value; }
        }

        public CClDataRateRx Picc
        {
            get { return _picc; }
            set { _picc = value; }
        }

        internal override void Play(CContactlessSimulator simulator)
        {
            if (_pcd != null)
            {
                simulator.NextPcdRate = (int)_pcd.DataRate;
            }
        }
    }

    /// <summary>
    /// Changes the data rate and subcarrier of a vicinity card's answers, which the capture of the reader frame does
    /// not hold.
    /// </summary>
    public class CClChangeDataRateVicinity : CClAction
    {
        private EClVccDataRateRx _dataRate;
        private EClVccSubCarrier _subcarrier;

        public CClChangeDataRateVicinity(ICoupler coupler)
            : base(coupler)
        {
        }

        public EClVccDataRateRx DataRate
        {
            get { return _dataRate; }
            set { _dataRate = value; }
        }

        public EClVccSubCarrier Subcarrier
        {
            get { return _subcarrier; }
            set { _subcarrier = value; }
        }

        internal override void Play(CContactlessSimulator simulator)
        {
        }
    }

    /// <summary>
    /// One exchange of the simulated card: the reader frame expected (hex, PcdFrameLength bytes, with its CRC when
    /// PcdCrc is On) and the card's response (hex, PiccFrameLength bytes, none when empty). Playing it plays the
    /// reader frame at the card type's modulation.
    /// </summary>
    public class CClExchange : CClAction
    {
        /// <summary>
        /// Whether the reader frame carries a CRC.
        /// </summary>
        public enum EPcdCrc
        {
            Off,
            On
        }

        /// <summary>
        /// Whether the card's response carries a CRC.
        /// </summary>
        public enum EPiccCrc
        {
            Off,
            On
        }

        private EPcdCrc _pcdCrc;
        private string _pcdFrameExpected;
        private int _pcdFrameLength;
        private CClCardType _pcdFrameTypeNew;
        private EPiccCrc _piccCrc;
        private string _piccResponse;
        private int _piccFrameLength;
        private bool _synchro;

        public CClExchange(ICoupler coupler)
            : base(coupler)
        {
        }

        public EPcdCrc PcdCrc
        {
            get { return _pcdCrc; }
            set { _pcdCrc = value; }
        }

        public string PcdFrameExpected
        {
            get { return _pcdFrameExpected; }
            set { _pcdFrameExpected = value; }
        }

        public int PcdFrameLength
        {
            get { return _pcdFrameLength; }
            set { _pcdFrameLength = value; }
        }

        public CClCardType PcdFrameTypeNew
        {
            get { return _pcdFrameTypeNew; }
            set { _pcdFrameTypeNew = value; }
        }

        public EPiccCrc PiccCrc
        {
            get { return _piccCrc; }
            set { _piccCrc = value; }
        }

        public string PiccResponse
        {
            get { return _piccResponse; }
            set { _piccResponse = value; }
        }

        public int PiccFrameLength
        {
            get { return _piccFrameLength; }
            set { _piccFrameLength = value; }
        }

        /// <summary>
        /// Whether the exchange is synchronised on the reader frame.
        /// </summary>
        public bool Synchro
        {
            get { return _synchro; }
            set { _synchro = value; }
        }

        internal override void Play(CContactlessSimulator simulator)
        {
            byte[] frame = Hex.ToBytes(_pcdFrameExpected);
            if (frame.Length == 0 || frame.Length != _pcdFrameLength)
            {
                throw new ArgumentException("PcdFrameLength does not match PcdFrameExpected");
            }
            if (Hex.ToBytes(_piccResponse).Length != _piccFrameLength)
            {
                throw new ArgumentException("PiccFrameLength does not match PiccResponse");
            }
            EClCardType cardType = _pcdFrameTypeNew == null ? EClCardType.None : _pcdFrameTypeNew.CardType;
            if (cardType == EClCardType.None)
            {
                throw new ArgumentException("No card type for the reader frame");
            }
            bool shortFrame = RfFrontEnd.IsTypeA(cardType) && _pcdCrc == EPcdCrc.Off && frame.Length == 1 && frame[0] < 0x80;
            if (_pcdCrc == EPcdCrc.On)
            {
                frame = RfFrontEnd.WithCrc(frame, cardType);
            }
            int rate = simulator.NextPcdRate >= 0 ? simulator.NextPcdRate : RfFrontEnd.NativeRate(cardType);
            simulator.NextPcdRate = -1;
            RfFrontEnd frontEnd = Coupler.FrontEnd;
            frontEnd.Trigger(RfFrontEnd.FrameEnvelope(cardType, rate, frame, shortFrame), frontEnd.FieldThousand / 1000.0);
        }
    }
}
