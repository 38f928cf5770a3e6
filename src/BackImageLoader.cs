/*
 * Shows an image from StreamingAssets on the UITexture attached to the same object, which stays
 * hidden until Load is called. Load throws away the previous texture and starts a WWW coroutine
 * that fills a new one. Update clears IsLoading once the coroutine has assigned that texture, and
 * Release destroys the shown texture and hides the widget again.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UITexture))]
public class BackImageLoader : MonoBehaviour
{
    public string imagePath;
    public bool IsLoading = false;

    UITexture uiTexture;
    Texture2D texture;

    void Awake()
    {
        uiTexture = gameObject.GetComponent<UITexture>();
        uiTexture.enabled = false;
    }

    void Update()
    {
        if(IsLoading && uiTexture.mainTexture != null)
        {
            IsLoading = false;
        }
    }

    public void Load()
    {
        uiTexture.enabled = true;
        // Cleared first so that Update cannot see the previous image and end IsLoading before the
        // new one arrives.
        uiTexture.mainTexture = null;
        IsLoading = true;
        if(texture != null)
        {
            DestroyImmediate(texture, true);
        }
        // The 640x1020 size is only a starting allocation; LoadImageIntoTexture replaces the
        // contents with the decoded file.
        texture = new Texture2D(640, 1020, TextureFormat.RGB24, false);
        StartCoroutine(load());
    }

    IEnumerator load()
    {
        var path = Application.streamingAssetsPath +"/" + imagePath;
        using (var loader = new WWW(path))
        {
            yield return loader;
            loader.LoadImageIntoTexture(texture);
        }
        uiTexture.mainTexture = texture;
    }

    public void Release()
    {
        if(uiTexture.mainTexture != null)
        {
            texture = null;
            Destroy(uiTexture.mainTexture);
        }
        uiTexture.enabled = false;
    }
}
