namespace Gemini.ImageLoader
{
    /// <summary>
    /// Holder of loaded images; the battle log managers name it, nothing calls it.
    /// </summary>
    public class ImageCacheHolder
    {
    }
}
