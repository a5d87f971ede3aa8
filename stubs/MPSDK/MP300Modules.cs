// Stand-in for the instrument maker's MP300Modules (MP300Modules, MP300Modules.Enums): device and command handlers and
// the analogue measurement over the virtual coupler; a pulse plays the loaded waveshape at the field set.
using System;
using System.Collections.Generic;
using System.Windows;
using MP300Modules.Enums;
using MPSDK;
using MPSDK.Coupler.CouplerType;
using MPSDK.Protocol;
using MPSDK.Scope;
using MPSDK.SignalGeneration;
using SignalProcessing.ObjectModel;

namespace MP300Modules.Enums
{
    /// <summary>
    /// How the generator shapes its modulation.
    /// </summary>
    public enum EModulationGenerationMode
    {
        TclV2
    }

    /// <summary>
    /// Input impedances of the analogue measurement, in ohms.
    /// </summary>
    public enum EAnalogInImpedance
    {
        Value1000000 = 1000000
    }
}

namespace MP300Modules
{
    /// <summary>
    /// Voltmeter ranges of the analogue measurement; the value is the peak voltage in millivolts.
    /// </summary>
    public enum EVoltRange
    {
        Range10V = 10000,
        Vrms_1 = 1414,
        Vrms_10 = 14142
    }

    /// <summary>
    /// The field and generator settings of a coupler for one card type, through its protocol interface.
    /// </summary>
    public abstract class CDevicesHandler
    {
        private readonly CProtocol _protocolInterface;
        private readonly RfFrontEnd _frontEnd;

        protected CDevicesHandler(CProtocol protocolInterface)
        {
            _protocolInterface = protocolInterface;
            _frontEnd = protocolInterface.Coupler.FrontEnd;
        }

        public CProtocol ProtocolInterface
        {
            get { return _protocolInterface; }
        }

        /// <summary>
        /// Switches the field on at the strength given, in thousandths of the nominal field (1000: 1 V peak).
        /// </summary>
        public void SetFieldStrengthThousand(int fieldStrengthThousand)
        {
            if (fieldStrengthThousand < 0)
            {
                throw new ArgumentOutOfRangeException("fieldStrengthThousand");
            }
            _frontEnd.FieldThousand = fieldStrengthThousand;
            _frontEnd.FieldOn = true;
        }

        public void PowerOff()
        {
            _frontEnd.FieldOn = false;
        }

        public void ActivateRxChannel()
        {
            _frontEnd.RxOn = true;
        }

        /// <summary>
        /// The virtual receive channel needs no adjusting to the field.
        /// </summary>
        public void AdjustRxChannel()
        {
        }

        /// <summary>
        /// The virtual generator's pulse comes from the waveshape loaded alone: no card-type setting.
        /// </summary>
        public void SelectCardType()
        {
        }

        public void SelectModulationGeneration(EModulationGenerationMode mode)
        {
            _frontEnd.TclV2Generation = mode == EModulationGenerationMode.TclV2;
        }

        /// <summary>
        /// Loads the waveshape the next pulses play, leaving the field as it is. Needs the TclV2 generation mode.
        /// </summary>
        public void SetTCL2WaveformConditionNoField(WaveShapeReturn waveshape)
        {
            if (!_frontEnd.TclV2Generation)
            {
                throw new InvalidOperationException("Select the TclV2 modulation generation first");
            }
            if (waveshape == null || waveshape.FallingEdge == null || waveshape.FallingEdge.Count == 0 || waveshape.RisingEdge == null
                || waveshape.RisingEdge.Count == 0 || waveshape.SignalSamplingRate <= 0 || waveshape.PauseTime < 0)
            {
                throw new ArgumentException("Incomplete waveshape", "waveshape");
            }
            _frontEnd.Waveshape = waveshape;
        }
    }

    /// <summary>
    /// Type A devices. The virtual coupler receives and spies itself: rxCoupler and spyCoupler (null) are not used, nor
    /// is manchesterCoding, since a pulse carries no bits.
    /// </summary>
    public class CDevicesHandlerTypeA : CDevicesHandler
    {
        public CDevicesHandlerTypeA(ICoupler coupler, ICoupler rxCoupler, ICoupler spyCoupler, bool manchesterCoding)
            : base(new IR14443_TypeA(coupler))
        {
        }
    }

    /// <summary>
    /// Type B devices.
    /// </summary>
    public class CDevicesHandlerTypeB : CDevicesHandler
    {
        public CDevicesHandlerTypeB(ICoupler coupler, ICoupler rxCoupler, ICoupler spyCoupler, bool manchesterCoding)
            : base(new IR14443_TypeB(coupler))
        {
        }
    }

    /// <summary>
    /// Type F 212 kbit/s devices.
    /// </summary>
    public class CDevicesHandlerNFCF212 : CDevicesHandler
    {
        public CDevicesHandlerNFCF212(ICoupler coupler, ICoupler rxCoupler, ICoupler spyCoupler, bool manchesterCoding)
            : base(new IRNfc(coupler))
        {
        }
    }

    /// <summary>
    /// Type F 424 kbit/s devices.
    /// </summary>
    public class CDevicesHandlerNFCF424 : CDevicesHandler
    {
        public CDevicesHandlerNFCF424(ICoupler coupler, ICoupler rxCoupler, ICoupler spyCoupler, bool manchesterCoding)
            : base(new IRNfc(coupler))
        {
        }
    }

    /// <summary>
    /// Vicinity devices.
    /// </summary>
    public class DevicesHandlerVicinity : CDevicesHandler
    {
        public DevicesHandlerVicinity(ICoupler coupler, ICoupler rxCoupler, ICoupler spyCoupler, bool manchesterCoding)
            : base(new IR15693(coupler))
        {
        }
    }

    /// <summary>
    /// Commands sent through a protocol interface.
    /// </summary>
    public abstract class CCommandsHandler
    {
        private readonly CProtocol _protocolInterface;

        protected CCommandsHandler(CProtocol protocolInterface)
        {
            if (protocolInterface == null)
            {
                throw new ArgumentNullException("protocolInterface");
            }
            _protocolInterface = protocolInterface;
        }

        /// <summary>
        /// Plays the loaded waveshape once; an armed burst measure records it.
        /// </summary>
        /// <param name="waitEnd">Wait for the pulse's end; the virtual pulse is over at once.</param>
        public void SendOnePulse(bool waitEnd)
        {
            _protocolInterface.Coupler.FrontEnd.Pulse();
        }
    }

    public class CCommandsHandlerTypeA : CCommandsHandler
    {
        public CCommandsHandlerTypeA(IR14443_TypeA protocolInterface)
            : base(protocolInterface)
        {
        }
    }

    public class CCommandsHandlerTypeB : CCommandsHandler
    {
        public CCommandsHandlerTypeB(IR14443_TypeB protocolInterface)
            : base(protocolInterface)
        {
        }
    }

    public class CCommandsHandlerNFCF : CCommandsHandler
    {
        public CCommandsHandlerNFCF(IRNfc protocolInterface)
            : base(protocolInterface)
        {
        }
    }

    public class CommandsHandlerVicinity : CCommandsHandler
    {
        public CommandsHandlerVicinity(IR15693 protocolInterface)
            : base(protocolInterface)
        {
        }
    }

    /// <summary>
    /// The analogue measurement of a coupler: captures the burst of the next pulse.
    /// </summary>
    public class Mp500AnalogMeasurement
    {
        private readonly RfFrontEnd _frontEnd;

        public Mp500AnalogMeasurement(ICoupler coupler)
        {
            _frontEnd = CouplerContactless.From(coupler).FrontEnd;
        }

        /// <summary>
        /// Samples beyond the range are clipped.
        /// </summary>
        public void SelectVoltmeterRange(EVoltRange range)
        {
            _frontEnd.RangePeak = (int)range / 1000.0;
        }

        /// <summary>
        /// The virtual input has this one impedance: nothing to set.
        /// </summary>
        public void SelectInputImpedanceAnalogIn(Enums.EAnalogInImpedance impedance)
        {
        }

        public void StartRfBurstMeasure(CBurstClConfig config)
        {
            _frontEnd.Arm(config);
        }

        /// <summary>
        /// The captured burst: nbPoint samples of the carrier (time s, V), written to fileName too when one is named.
        /// </summary>
        /// <param name="inVolts">Values in volts, the only form the virtual coupler gives.</param>
        public Signal DownloadSignalFile(int nbPoint, string fileName, bool inVolts)
        {
            List<Point> samples = _frontEnd.Capture(nbPoint);
            if (!string.IsNullOrEmpty(fileName))
            {
                RfFrontEnd.WriteMpat(fileName, samples);
            }
            var signal = new Signal { Points = samples };
            signal.Characteristics.SamplingRate = RfFrontEnd.SamplingRate;
            return signal;
        }
    }
}
