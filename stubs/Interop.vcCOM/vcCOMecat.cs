// Stand-in for the host's type library, eCat part (vcCOMecat): only the members 001's wrapper declares.
namespace vcCOMecat
{
	using System;

	public interface IvcECat
	{
		string getUriFromVcid(string Vcid);
		string getVcidFromUri(string Uri);
		string getUriFromECatPath(string ECatPath, string RelativePath);
		Array getECatPathFromUri(string Uri);
	}

	public interface IvcECatConfig
	{
		Array LocalECatPaths { get; }
		Array RemoteECatPaths { get; }
		int CurrentUserId { get; }
		Array getECatPath(int pathId, bool translateName);
		int addLocalPath(string Name, string Path, string SearchFilter, int UserId);
		bool updateLocalPath(int pathId, string Name, string Path, string SearchFilter, int UserId);
		bool removeLocalPath(int pathId);
		int addRemotePath(string Name, string Uri, int SynchronizationInterval);
		bool updateRemotePath(int pathId, string Name, string Uri, int SynchronizationInterval);
		bool removeRemotePath(int pathId);
		void notifyECatConfigChanged();
		Array getECatPathList(bool AllUsers, bool IncludeRemotePaths, bool TranslateNames);
	}
}
