// Stand-in for the host's type library, GUI part (vcCOMgui): only what the repo calls.
namespace vcCOMgui
{
	public interface IvcGuiProperty
	{
		object GetHint(string Name);
		void SetHint(string Name, object Hint);
	}

	public interface IvcGuiPropertyList
	{
		vcCOM.IvcPropertyList2 GuiPropertySubset { get; }
	}
}
