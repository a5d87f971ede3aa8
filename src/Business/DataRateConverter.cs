using System;
using MPSDK.MPCom.Enumeration.ContactLess;
using SignalProcessing.ObjectModel;

namespace MPSimulator.Business.Converter
{
    /// <summary>
    /// Converts the instrument's data rates into the ones the signal analysis works with.
    /// </summary>
    public static class DataRateConverter
    {
        /// <summary>
        /// Gives the analysis data rate of a receive data rate; the rates the analysis does not know
        /// (None and those above 848 kbit/s) throw.
        /// </summary>
        public static DataRate ConvertEClDataRateRxToDataRate(this EClDataRateRx dataRate)
        {
            switch (dataRate)
            {
                case EClDataRateRx.DR_ASK_106:
                    return DataRate.Rate_106;
                case EClDataRateRx.DR_ASK_212:
                    return DataRate.Rate_212;
                case EClDataRateRx.DR_ASK_424:
                    return DataRate.Rate_424;
                case EClDataRateRx.DR_ASK_848:
                    return DataRate.Rate_848;
                default:
                    throw new ArgumentOutOfRangeException("dataRate");
            }
        }
    }
}
