/*
 * Declares the delegate that carries SimulationModelLoadEventArgs to subscribers.
 */
using TelveVo.EcatUi.Events;

namespace TelveVo.EcatUi{
    namespace Events {
        public delegate void SimulationModelLoadEventHandler(object sender, SimulationModelLoadEventArgs e);
    }
}
