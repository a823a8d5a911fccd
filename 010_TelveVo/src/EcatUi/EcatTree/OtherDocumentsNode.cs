/*
 * A populable node holding a database handle whose Populate only takes a per-node lock and adds no
 * children.
 */
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.EcatUi.EcatTree
{
    class OtherDocumentsNode : PopulableIdTreeNode
    {

        private EcatDbInterface db;
        private object thisLock = new object();

        public OtherDocumentsNode(string text, EcatTree ecatTree, EcatDbInterface db)
            : base(text, ecatTree)
        {
            this.db = db;
        }

        public override void Populate()
        {
            lock (this.thisLock)
            {
            }
        }

    }
}
