/*
 * Pairs a display string with a typed value, so list controls show the text through ToString while
 * code reads Value. Items sort by their text.
 */
using System;
using System.Windows.Forms;
using TelveVo.EcatUi.EcatTree;

namespace TelveVo.EcatUi
{
    internal class DdlValueItem<T> : IComparable<DdlValueItem<T>>
    {
        private string text;
        private T value;

        public DdlValueItem(string text, T value)
        {
            this.value = value;
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }

        public string Text
        {
            get { return text; }
        }

        public T Value
        {
            get { return value; }
        }

        /// <summary>
        /// Uses culture-sensitive string ordering on the two texts; a null other throws because its
        /// field is read directly.
        /// </summary>
        public int CompareTo(DdlValueItem<T> other)
        {
            return text.CompareTo(other.text);
        }
    }
}
