/*
 * Base for editor rows attached to a property, where the property row is both the tree parent and
 * the Owner that subclasses reach.
 */
namespace TelveVo.Radical.Properties
{
    internal abstract class PropertyEditorModel : EditorModel
    {
        private PropertyModel owner;

        protected PropertyEditorModel(PropertyModel property)
            : base(property)
        {
            this.owner = property;
        }
        protected PropertyModel Owner { get { return owner; } }
    }
}
