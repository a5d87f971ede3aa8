/*
 * Captures the analogue waveform of a reader polling command by making the coupler emulate a card.
 * CaptureWaveformPcd builds a one-exchange simulator script with CreateSimulator. It then arms the
 * burst scope with a delay and trigger chosen from the card type, runs the script, and reads the
 * oscilloscope measurement into TempFile. Coupler must be set, through the property or
 * ChangeCoupler, before a capture. CouplerWaveformAvailable tells whether the coupler is a
 * physical contactless coupler with advanced analog measurement.
 */
using MPModel.Tools;
using MPSDK;
using MPSDK.Coupler.CouplerType;
using MPSDK.MPCom.Enumeration;
using MPSDK.MPCom.Enumeration.ContactLess;
using MPSDK.MPCom.Enumeration.ContactLess.Vicinity;
using MPSDK.Protocol;
using MPSDK.Protocol.Simulator.Contactless;
using MPSDK.Protocol.Simulator.Contactless.Action;
using MPSDK.Scope;
using MPSDK.Scope.Burst;
using System;
using System.Linq;
using MPSDK.Scope.MeasurementResult;
using MPSDK.SignalGeneration;
using MPSimulator.ViewModels.Waveform;

namespace MPSimulator.Business
{
    /// <summary>
    /// Class to manage the Waveform replayer
    /// </summary>
    public class WaveformReplayerController
    {
        public WaveformReplayerController()
        {
            // The temporary file name is fetched once per controller and passed to every capture.
            TempFile = TempFileTools.GetTempFileName();
        }
        /// <summary>
        /// Coupler currently used
        /// </summary>
        public ICoupler Coupler { get; set; }

        public WaveformReplayerViewModel Replayer { get; set; }

        /// <summary>
        /// Last waveshape generated, used when the temporary file has been deleted by the system
        /// </summary>
        public WaveShapeReturn LastWaveshapeGenerated { get; set; }

        /// <summary>
        /// The temporary file used to stored the captured waveform
        /// </summary>
        public string TempFile { get; set; }

        /// <summary>
        /// Call if the Tx coupler changes
        /// </summary>
        public void ChangeCoupler(ICoupler coupler)
        {
            Coupler = coupler;
        }

        /// <summary>
        /// Capture the waveform
        /// </summary>
        public AnalogueMeasurementResult CaptureWaveformPcd(EClCardType cardType, EClDataRateRx dataRate, string pollingCommand, int timeout, bool addCrcPcd)
        {
            // Both checks run before any coupler interface is fetched, so a bad call does not
            // touch the hardware.
            if (Coupler == null)
            {
                throw new Exception("Coupler null");
            }

            if (string.IsNullOrWhiteSpace(pollingCommand))
            {
                throw new Exception("Empty polling command");
            }

            CContactlessSimulator simuInterface = Coupler.GetProtocolInterface(EProtocolInterface.Simulator_ContactLess) as CContactlessSimulator;
            IR14443 ntag14443Interface = Coupler.GetProtocolInterface(EProtocolInterface.NTAG_ISO14443) as IR14443;
            TCL3BurstClMeasure scopeBurst = Coupler.GetScopeInterface(EScopeInterface.SCOPE_TCL3_BURST_CL_MEASURE) as TCL3BurstClMeasure;
            IRMisc misc = Coupler.GetProtocolInterface(EProtocolInterface.READER_MISC) as IRMisc;

            // Each interface was obtained with an 'as' cast. A coupler lacking any of the four
            // gives null here and stops the capture with the same message as a missing coupler.
            if (simuInterface == null || ntag14443Interface == null || scopeBurst == null || misc == null)
            {
                throw new Exception("Coupler null");
            }

            ntag14443Interface.ActivateCardEmulation();

            // After this folding, VIP and generic B get the -1000000 delay of the plain B type
            // instead of 0. CreateSimulator also tags their expected frame with the plain B type.
            if (cardType == EClCardType.CLT_VIP || cardType == EClCardType.CLT_ISO14443_4B_ATQB_GENERIC)
            {
                cardType = EClCardType.CLT_ISO14443_4B_ATQB;
            }

            // The simulator is opened before the try block, so a failure while building the script
            // leaves nothing for the finally block to close. Once an id exists, the finally block
            // closes it.
            int simuId = CreateSimulator(cardType, dataRate, pollingCommand, addCrcPcd);
            try
            {
                // For CLT_ISO14443_4A_ATQA this gives delay -1000000 with trigger
                // EClTrigger_106_Tx212_Tx105. For CLT_ISOVCD_ICODE2 it gives delay 200000 with the
                // VCD Tx 106 trigger. A card type with no trigger throws here, inside the try.
                CMeasureClConfig scopeMeasureClConfig = new CMeasureClConfig { Delay = GetDelay(cardType), RfTrigger = GetTriggerCardEmulation(cardType) };

                CBurstClConfig burstClConfig = new CBurstClConfig { Enabled = true, GlobalConfig = scopeMeasureClConfig };

                //Config
                ntag14443Interface.ActivateSeparatedRx(2);
                misc.SelectInputImpedanceAnalogIn(EAnalogInImpedance.EAnalogInImpedance_1Mohms);
                scopeBurst.SelectRange(EVoltRange.EVoltRange_05);

                //Starting measure
                scopeBurst.StartRfBurstMeasure(burstClConfig);

                //Replay
                simuInterface.OpenChannel(2);
                // The scope is armed first so it records the exchange run here; the simulator is
                // closed before the result is read, also when a step here fails.
                simuInterface.ExecuteSimulator(simuId, timeout);
            }
            finally
            {
                // This runs whether or not the exchange succeeded. The measurement below is read
                // only after it, and only if no exception was thrown. It uses the capture's card
                // type and data rate and writes to TempFile.
                simuInterface.CloseSimulatorAndChannel(simuId);
            }

            //Get Result
            return scopeBurst.PerformAnalogueMeasurement(EAdvancedAnalogMeasurement.EAnalogMeasureOscillo, cardType, dataRate, true, TempFile);
        }

        /// <summary>
        /// The three ISO14443-4 A and B types share -1000000 and ICODE2 gets 200000. Every other
        /// type gets 0, including VIP and generic B when this is called directly with them.
        /// </summary>
        public int GetDelay(EClCardType cardType)
        {
            if (cardType == EClCardType.CLT_ISO14443_4A_ATQA)
            {
                return -1000000;
            }
            else if (cardType == EClCardType.CLT_ISO14443_4A_ATQA_GENERIC)
            {
                return -1000000; //Same as a, because ISO14443_4A_ATQA has been changed now
            }
            else if (cardType == EClCardType.CLT_ISO14443_4B_ATQB)
            {
                return -1000000;
            }
            else if (cardType == EClCardType.CLT_ISOVCD_ICODE2)
            {
                return 200000;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Unlike GetDelay, an unlisted card type throws ArgumentOutOfRangeException instead of
        /// getting a default, so such a type cannot be captured.
        /// </summary>
        private ERfMeasureTrigger GetTriggerCardEmulation(EClCardType cardType)
        {
            switch (cardType)
            {
                case EClCardType.CLT_ISO14443_4A_ATQA:
                case EClCardType.CLT_MV5k_PROXIMITY:
                case EClCardType.CLT_MIFARE_DESFIRE_EV2:
                    return ERfMeasureTrigger.EClTrigger_106_Tx212_Tx105;
                case EClCardType.CLT_ISO14443_4A_ATQA_GENERIC:
                    return ERfMeasureTrigger.EClTrigger_106_Tx418_Tx0817;
                case EClCardType.CLT_ISO14443_4B_ATQB:
                case EClCardType.CLT_VIP:
                    return ERfMeasureTrigger.EClTrigger_Tx301T_106_Tx450_Tx0213;
                case EClCardType.CLT_ISO14443_4B_ATQB_GENERIC:
                    return ERfMeasureTrigger.EClTrigger_Tx301T_106_Tx450_Tx0213;
                case EClCardType.CLT_ISOVCD_ICODE2:
                    return ERfMeasureTrigger.EClTrigger_CL_VCD_TX_106;
                default:
                    throw new ArgumentOutOfRangeException("cardType");
            }
        }

        /// <summary>
        /// Check if the current coupler TX supports the waveform measurement
        /// </summary>
        public bool CouplerWaveformAvailable()
        {
            // Non-contactless and virtual couplers return false before the measurement feature
            // flag is read.
            CouplerContactless couplerContactless = Coupler as CouplerContactless;

            if (couplerContactless == null)
            {
                return false;
            }
            if (couplerContactless.IsVirtual)
            {
                return false;
            }

            return couplerContactless.MeasurementFeatureSupported.AdvancedAnalogMeasurementAvailable;
        }

        /// <summary>
        /// Builds the script in order: an optional data-rate change step, then one exchange that
        /// expects pollingCommand from the reader and sends no response. The caller owns the
        /// returned id and must close it.
        /// </summary>
        private int CreateSimulator(EClCardType cardType, EClDataRateRx dataRate, string pollingCommand, bool addCrcPcd)
        {
            // A direct cast is used here, whereas CaptureWaveformPcd uses 'as'; on that path it
            // has already checked this interface.
            CContactlessSimulator simuInterface = (CContactlessSimulator)Coupler.GetProtocolInterface(EProtocolInterface.Simulator_ContactLess);
            int simuId = simuInterface.OpenSimulator();

            // Only the two A types get a data-rate step. The reader side is looked up through
            // GetDataRateTxFromRx, and the card side is dataRate itself. First throws if either
            // list has no matching entry.
            if (cardType == EClCardType.CLT_ISO14443_4A_ATQA || cardType == EClCardType.CLT_ISO14443_4A_ATQA_GENERIC)
            {
                CClChangeDataRate chg = new CClChangeDataRate(Coupler) //Change the data rate of the next rx frame only
                    {
                        Pcd = CClDataRateTxList.ListClDataRateTx.First(t => t.DataRate == GetDataRateTxFromRx(dataRate)), //Contactless request data rate
                        Picc = CClDataRateRxList.ListClDataRateRx.First(t => t.DataRate == dataRate) //Response data rate
                    };
                simuInterface.AddToSimulator(chg);
            }
            else if (cardType == EClCardType.CLT_ISOVCD_ICODE2)
            {
                // ICODE2 always uses the first rate and subcarrier and ignores dataRate.
                CClChangeDataRateVicinity vic = new CClChangeDataRateVicinity(Coupler)
                    {
                        DataRate = EClVccDataRateRx.CLVCC_DATA_RATE_RX_1,
                        Subcarrier = EClVccSubCarrier.CLVCC_SUBCARRIER_1
                    };
                simuInterface.AddToSimulator(vic);
            }

            // The frame length counts two characters per byte, so a command of "2600" gives 2; an
            // odd length is rounded down.
            CClExchange ex = new CClExchange(Coupler)
            {
                PcdCrc = addCrcPcd ? CClExchange.EPcdCrc.On : CClExchange.EPcdCrc.Off,
                PcdFrameExpected = pollingCommand,
                PcdFrameLength = pollingCommand.Length / 2,
                PcdFrameTypeNew = new MPSDK.MPCom.Enumeration.ContactLess.CClCardType { CardType = cardType, DataCode = (int)cardType },
                PiccCrc = CClExchange.EPiccCrc.Off,
                PiccResponse = "",
                PiccFrameLength = 0,
                Synchro = true
            };

            simuInterface.AddToSimulator(ex);

            return simuId;
        }

        /// <summary>
        /// Maps each ASK receive rate to the transmit rate of the same speed; any other value
        /// throws.
        /// </summary>
        private EClDataRateTx GetDataRateTxFromRx(EClDataRateRx rx)
        {
            switch (rx)
            {
                case EClDataRateRx.DR_ASK_106:
                    return EClDataRateTx.DR_ASK_106;
                case EClDataRateRx.DR_ASK_212:
                    return EClDataRateTx.DR_ASK_212;
                case EClDataRateRx.DR_ASK_424:
                    return EClDataRateTx.DR_ASK_424;
                case EClDataRateRx.DR_ASK_848:
                    return EClDataRateTx.DR_ASK_848;
                case EClDataRateRx.DR_ASK_1695:
                    return EClDataRateTx.DR_ASK_1695;
                case EClDataRateRx.DR_ASK_3390:
                    return EClDataRateTx.DR_ASK_3390;
                case EClDataRateRx.DR_ASK_6780:
                    return EClDataRateTx.DR_ASK_6780;
                default:
                    throw new ArgumentOutOfRangeException("rx");
            }
        }
    }
}
