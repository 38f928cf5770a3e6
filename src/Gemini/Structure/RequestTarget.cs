namespace Gemini.Structure
{
	/// <summary>
	/// One resource file to download and where it is saved.
	/// </summary>
	public class RequestTarget
	{
		public string RequestUrl;
		public string SavePath;
		public bool IsDone;
	}
}
