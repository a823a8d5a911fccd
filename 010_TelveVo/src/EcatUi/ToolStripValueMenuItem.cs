/*
 * A menu item that carries a typed value alongside its caption, so a click handler can read Value.
 * The caption also becomes the item's Name.
 */
using System;
using System.Windows.Forms;

namespace TelveVo.EcatUi
{
    class ToolStripValueMenuItem<T> : ToolStripMenuItem
    {
        private T value;
        public T Value
        {
            get { return value; }
            set { this.value = value; }
        }
        public ToolStripValueMenuItem(String text, T value)
        {
            this.Text = text;
            this.Name = text;
            this.value = value;
        }

    }
}
