/*
 * Carries a progress value and a status message to a COM host. The constructor takes the value
 * first.
 */
using System.Runtime.InteropServices;

namespace TelveVo.EcatUi.Events {
    [ComVisibleAttribute( true ), GuidAttribute("AE4B39CB-0AAD-4eb2-AE15-FB1CE487E2B8")]
    public struct SetProgressBarEventArgs
    {
        public string Message;
        public double Value;

        public SetProgressBarEventArgs( double value, string message) {
            Value = value;
            Message = message;
        }
    }
}
