using ASAM.HILAPI.Interfaces.Common.Signal;

namespace ASAM.HILAPI.torneTec.Common.Signal
{
    /// <summary>
    /// Signal description set handed out by SignalGenerator.SignalDescriptionSet, whose getter
    /// fills internalSigDescSet by reflection with the implementation's set.
    /// </summary>
    public class SignalDescriptionSet : ISignalDescriptionSet
    {
        private ISignalDescriptionSet internalSigDescSet;
    }
}
