/*
 * Declares a single method for reporting a progress value with a message.
 */
namespace TelveVo.EcatUi {
    interface ProgressBarProvider {
        void Set(double progress, string message);
    }
}
