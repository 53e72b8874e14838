/*
 * Declares what a DMX widget driver offers: setup with timeouts and shutdown, sending and reading
 * raw DMX frames, RDM get and set requests that return an RdmAnswer, and full or additive RDM
 * discovery returning lists of device UIDs.
 */
using System.Collections.Generic;
using SerialDmxDriver.Common.RDM;

namespace SerialDmxDriver.API
{
    public interface IDmxWidget
    {
        void Init(int portReadTimeout, int sleepAfterSend);
        bool Shutdown();
        void ConfigureRdmDiscovery(int muteRetries, int branchAttempts);
        void DmxOut(byte[] frame);
        byte[] DmxIn();
        RdmAnswer RdmGet(RdmUid targetUid, int subDevice, int parameterId);
        RdmAnswer RdmGet(RdmUid targetUid, int subDevice, int parameterId, byte[] data);
        RdmAnswer RdmSet(RdmUid targetUid, int subDevice, int parameterId, byte[] data);
        List<RdmUid> RdmDiscoverFull();
        List<RdmUid> RdmDiscoverAdditive();

    }
}
