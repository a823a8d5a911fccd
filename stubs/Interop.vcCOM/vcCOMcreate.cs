// Stand-in for the host's type library, property creation part (vcCOMcreate): only what the repo calls.
namespace vcCOMcreate
{
	public interface IvcPropertyListCapabilities
	{
		object CreatablePropertyTypes { get; }
	}

	public interface IvcPropertyType
	{
		string Name { get; }
		int ParameterCount { get; }
		object GetParameterTypes(int Index);
		string GetTypeString(object Parameters);
	}
}
