using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// Only carries a serialized sprite array for scene objects; there is no logic here.
    /// </summary>
    public class ImagePack : MonoBehaviour
    {
        public Sprite[] Images;
    }
}
