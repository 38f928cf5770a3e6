/*
 * Read-only pairing of a sound's name with its path, both fixed by the constructor.
 */
namespace Gemini
{
	public class SoundCatalogItem
	{
		private readonly string name;
		private readonly string path;

		public SoundCatalogItem(string name, string path)
		{
			this.name = name;
			this.path = path;
		}

		public string Name
		{
			get { return name; }
		}

		public string Path
		{
			get { return path; }
		}
	}
}
