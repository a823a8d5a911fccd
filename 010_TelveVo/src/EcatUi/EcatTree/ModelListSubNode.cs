using TelveVo.ModelDb.TypeLib;

namespace TelveVo.EcatUi.EcatTree
{
    /// <summary>
    /// One model list under the Model Lists root, or one of its two action entries. DefaultListId
    /// is NonDefault (-1) for the user's own lists; SourcePath is set for lists that come from a
    /// folder.
    /// </summary>
    class ModelListSubNode : IdTreeNode
    {
        private DefaultModelList defaultListId = DefaultModelList.NonDefault;
        private string sourcePath;

        public ModelListSubNode(string text) : base(text) { }

        public DefaultModelList DefaultListId
        {
            get { return defaultListId; }
            set { defaultListId = value; }
        }

        public string SourcePath
        {
            get { return sourcePath; }
            set { sourcePath = value; }
        }
    }
}
