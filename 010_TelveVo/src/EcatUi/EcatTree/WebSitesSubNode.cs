using TelveVo.EcatUi;

namespace TelveVo.EcatUi.EcatTree
{
    /// <summary>
    /// Web site sub tree parent node
    /// </summary>
    class WebSitesSubNode : IdTreeNode
    {
        private bool fromRegistry;

        /// <summary>
        /// Plain flag with no side effects when it is set.
        /// </summary>
        public bool FromRegistry { get { return fromRegistry; } set { fromRegistry = value; } }

        public WebSitesSubNode(string text) : base(text) {}
    }
}
