/*
 * Declares the COM-visible callback interface that a host implements to receive each of the
 * control's event kinds.
 */
using System.Runtime.InteropServices;
using TelveVo.EcatUi.Events;

namespace TelveVo.EcatUi{
        [ComVisible(true),GuidAttribute("76D683D5-2831-49b3-A953-CD6F2B6017FF")]
        public interface EcatUserControlListener {
            void SimulationModelLoad(object sender, SimulationModelLoadEventArgs e);
            /// <summary>
            /// The two package callbacks take their arguments by ref so the host can write results
            /// back.
            /// </summary>
            void CreateComponentPackage(object sender, ref CreateComponentPackageEventArgs e );
            void InstallComponentPackage(object sender, ref InstallComponentPackageEventArgs e);
            void ModifyAttribute(object sender, ModifyAttributeEventArgs e);
            void SetProgressBar(object sender, SetProgressBarEventArgs e);
            void RunModelContextCommand(object sender, RunModelContextCommandEventArgs e);
        }
}
