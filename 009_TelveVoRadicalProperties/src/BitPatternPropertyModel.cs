/*
 * Splits a property's value into one BitModel per bit, with the bit count parsed from the
 * property's "Subtype" GUI hint after the first colon.
 */
using System;

namespace TelveVo.Radical.Properties
{
    internal class BitPatternPropertyModel : PropertyModel
    {
        BitModel[] bits;

        public BitPatternPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
            : base(parent, property)
        {
            vcCOMgui.IvcGuiProperty guiProperty = (vcCOMgui.IvcGuiProperty)property;
            string subtype = (string)guiProperty.GetHint("Subtype");
            int separator = subtype.IndexOf(':');
            // For a hint "x:8", separator is 1 and bitCount is 8; with no colon, IndexOf gives -1
            // and the whole hint is parsed.
            int bitCount = int.Parse(subtype.Substring(separator + 1));
            this.bits = new BitModel[bitCount];
            for (int i = 0; i < bitCount; i++)
            {
                int mask = 1 << i;
                // Bits are stored most significant first: with 4 bits, mask 1 lands at index 3 and
                // mask 8 at index 0.
                this.bits[bitCount - i - 1] = new BitModel(this, mask);
            }
        }

        public BitModel[] Bits { get { return this.bits; } }
    }
}
