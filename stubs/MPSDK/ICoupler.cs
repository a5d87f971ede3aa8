// Stand-in for the instrument SDK MPSDK (MPSDK): the coupler contract the plug-in and the replay library drive.
using System.Collections.Generic;
using MPSDK.MPCom.Enumeration;

namespace MPSDK
{
    /// <summary>
    /// A coupler of the instrument.
    /// </summary>
    public interface ICoupler
    {
        bool IsConnected { get; }

        bool IsPluginSimulatorEnable { get; }

        /// <summary>
        /// The licences the instrument holds.
        /// </summary>
        List<CLicense> GetLicenses();

        /// <summary>
        /// Ends the exchange under way.
        /// </summary>
        void Abort();

        /// <summary>
        /// The protocol interface asked (CContactlessSimulator, IR14443, IRMisc) over this coupler.
        /// </summary>
        object GetProtocolInterface(EProtocolInterface protocolInterface);

        /// <summary>
        /// The scope interface asked (TCL3BurstClMeasure) over this coupler.
        /// </summary>
        object GetScopeInterface(EScopeInterface scopeInterface);

        /// <summary>One exchange. Reader mode: the coupler sends pcdFrame and returns the card's answer in received.
        /// Card mode: the coupler plays the card: it waits for pcdFrame from the reader and answers piccFrame.</summary>
        /// <param name="timeout">Longest wait for the answer, in milliseconds.</param>
        /// <returns>0 when done; 1 when no answer came within the timeout (received is null); 2 when card mode is refused
        /// for want of a simulator licence; 3 when the exchange was aborted.</returns>
        int Exchange(bool cardMode, byte[] pcdFrame, byte[] piccFrame, long timeout, out byte[] received);
    }
}
