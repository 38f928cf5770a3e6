namespace Gemini.Structure
{
	/// <summary>
	/// _http chach info.[Gemini]
	/// </summary>
	public class ResourceInfo
	{
		/// <summary>
		/// Plain holder with no JSON binding.
		/// </summary>
		public string source;
		public double size;
		public double timestamp;
		public bool lazyload;
	}
}
