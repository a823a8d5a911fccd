/*
 * Declares the delegate that carries SetProgressBarEventArgs by value to subscribers.
 */
namespace TelveVo.EcatUi {
    namespace Events {
        public delegate void SetProgressBarEventHandler(object sender, SetProgressBarEventArgs e);
    }
}
