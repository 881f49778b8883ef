using ASAM.HILAPI.Interfaces.Common.Capturing;

namespace ASAM.HILAPI.torneTec.Common.Capturing
{
    /// <summary>
    /// Capture handed out by MAPort.CreateCapture, which fills internalCapture by reflection with
    /// the implementation's capture.
    /// </summary>
    public class Capture : ICapture
    {
        private ICapture internalCapture;
    }
}
