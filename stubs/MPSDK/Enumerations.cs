// Stand-in for the instrument SDK MPSDK (MPSDK.MPCom.Enumeration and its ContactLess namespaces): the enumerations and
// the data-rate lists the plug-in names.
using System.Collections.Generic;

namespace MPSDK.MPCom.Enumeration
{
    /// <summary>
    /// Licences an instrument may hold.
    /// </summary>
    public enum CLicense
    {
        LICENSE_SIMULATOR,
        LICENSE_SIMULATOR_TCL2,
        LICENSE_SIMULATOR_2
    }

    /// <summary>
    /// The protocol interfaces a coupler hands out.
    /// </summary>
    public enum EProtocolInterface
    {
        Simulator_ContactLess,
        NTAG_ISO14443,
        READER_MISC
    }

    /// <summary>
    /// The scope interfaces a coupler hands out.
    /// </summary>
    public enum EScopeInterface
    {
        SCOPE_TCL3_BURST_CL_MEASURE
    }

    /// <summary>
    /// The event that starts an RF burst capture.
    /// </summary>
    public enum ERfMeasureTrigger
    {
        ClRfBurst,
        CwWithModulation,
        EClTrigger_106_Tx212_Tx105,
        EClTrigger_106_Tx418_Tx0817,
        EClTrigger_Tx301T_106_Tx450_Tx0213,
        EClTrigger_CL_VCD_TX_106
    }

    /// <summary>
    /// The analogue measurements of the advanced measurement feature.
    /// </summary>
    public enum EAdvancedAnalogMeasurement
    {
        EAnalogMeasureOscillo
    }
}

namespace MPSDK.MPCom.Enumeration.ContactLess
{
    /// <summary>
    /// Contactless card types.
    /// </summary>
    public enum EClCardType
    {
        None,
        CLT_ISO14443_4A_ATQA,
        CLT_ISO14443_4A_ATQA_GENERIC,
        CLT_ISO14443_4B_ATQB,
        CLT_ISO14443_4B_ATQB_GENERIC,
        CLT_VIP,
        CLT_MV5k_PROXIMITY,
        CLT_MIFARE_DESFIRE_EV2,
        CLT_ISOVCD_ICODE2,
        Type_F_106,
        Type_F_212,
        Type_F_424
    }

    /// <summary>
    /// Data rates of the card's answer; each is twice the one before, from 106 kbit/s (fc/128).
    /// </summary>
    public enum EClDataRateRx
    {
        None,
        DR_ASK_106,
        DR_ASK_212,
        DR_ASK_424,
        DR_ASK_848,
        DR_ASK_1695,
        DR_ASK_3390,
        DR_ASK_6780
    }

    /// <summary>
    /// Data rates of the reader's frames; each is twice the one before, from 106 kbit/s (fc/128).
    /// </summary>
    public enum EClDataRateTx
    {
        DR_ASK_106,
        DR_ASK_212,
        DR_ASK_424,
        DR_ASK_848,
        DR_ASK_1695,
        DR_ASK_3390,
        DR_ASK_6780
    }

    /// <summary>
    /// A card type as the simulator's frames carry it.
    /// </summary>
    public class CClCardType
    {
        private EClCardType _cardType;
        private int _dataCode;

        public EClCardType CardType
        {
            get { return _cardType; }
            set { _cardType = value; }
        }

        public int DataCode
        {
            get { return _dataCode; }
            set { _dataCode = value; }
        }
    }

    /// <summary>
    /// One reader data rate of the instrument.
    /// </summary>
    public class CClDataRateTx
    {
        private EClDataRateTx _dataRate;

        public EClDataRateTx DataRate
        {
            get { return _dataRate; }
            set { _dataRate = value; }
        }
    }

    /// <summary>
    /// One card data rate of the instrument.
    /// </summary>
    public class CClDataRateRx
    {
        private EClDataRateRx _dataRate;

        public EClDataRateRx DataRate
        {
            get { return _dataRate; }
            set { _dataRate = value; }
        }
    }

    /// <summary>
    /// Every reader data rate the instrument offers.
    /// </summary>
    public static class CClDataRateTxList
    {
        private static readonly List<CClDataRateTx> _list = Build();

        public static List<CClDataRateTx> ListClDataRateTx
        {
            get { return _list; }
        }

        private static List<CClDataRateTx> Build()
        {
            var list = new List<CClDataRateTx>();
            foreach (EClDataRateTx rate in System.Enum.GetValues(typeof(EClDataRateTx)))
            {
                list.Add(new CClDataRateTx { DataRate = rate });
            }
            return list;
        }
    }

    /// <summary>
    /// Every card data rate the instrument offers.
    /// </summary>
    public static class CClDataRateRxList
    {
        private static readonly List<CClDataRateRx> _list = Build();

        public static List<CClDataRateRx> ListClDataRateRx
        {
            get { return _list; }
        }

        private static List<CClDataRateRx> Build()
        {
            var list = new List<CClDataRateRx>();
            foreach (EClDataRateRx rate in System.Enum.GetValues(typeof(EClDataRateRx)))
            {
                if (rate != EClDataRateRx.None)
                {
                    list.Add(new CClDataRateRx { DataRate = rate });
                }
            }
            return list;
        }
    }
}

namespace MPSDK.MPCom.Enumeration.ContactLess.Vicinity
{
    /// <summary>
    /// Data rates of a vicinity card's answer.
    /// </summary>
    public enum EClVccDataRateRx
    {
        CLVCC_DATA_RATE_RX_1
    }

    /// <summary>
    /// Subcarriers of a vicinity card's answer.
    /// </summary>
    public enum EClVccSubCarrier
    {
        CLVCC_SUBCARRIER_1
    }
}
