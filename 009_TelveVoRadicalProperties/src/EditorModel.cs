/*
 * Base for editor rows that never lazy-load and always ask for a custom row height.
 */
namespace TelveVo.Radical.Properties
{
    internal abstract class EditorModel : PropertyTreeViewModel
    {
        protected EditorModel(PropertyTreeViewModel parent) : base(parent, false)
        {
            this.HasCustomHeight = true;
        }
    }
}
