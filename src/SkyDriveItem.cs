namespace SkyDriveSimpleViewer
{
	/// <summary>
	/// A file or subfolder in a SkyDrive folder; ItemList shows its name.
	/// </summary>
	public class SkyDriveItem
	{
		public SkyDriveItem(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public override string ToString()
		{
			return Name;
		}
	}
}
