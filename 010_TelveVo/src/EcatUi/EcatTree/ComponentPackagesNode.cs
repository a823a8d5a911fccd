/*
 * Tree node that keeps the database interface passed in at construction; its Populate override
 * adds, removes and changes no child nodes.
 */
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;
using TelveVo.WatcherLibrary;

namespace TelveVo.EcatUi.EcatTree
{
    class ComponentPackagesNode : PopulableIdTreeNode
    {
        EcatDbInterface db;

        public ComponentPackagesNode(string text, EcatTree ecatTree, EcatDbInterface db)
            : base(text, ecatTree)
        {
            this.db = db;
        }

        public override void Populate()
        {

        }
    }
}
