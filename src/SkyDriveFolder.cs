namespace SkyDriveSimpleViewer
{
	/// <summary>
	/// A folder of the user's SkyDrive; FolderList shows its name.
	/// </summary>
	public class SkyDriveFolder
	{
		public SkyDriveFolder(string name, string webDAVUrl)
		{
			Name = name;
			WebDAVUrl = webDAVUrl;
		}

		public string Name { get; }

		public string WebDAVUrl { get; }

		public override string ToString()
		{
			return Name;
		}
	}
}
