/*
 * One screen-shape rule: when width divided by height is above or below aspectRatio, its objects
 * are stretched and moved.
 */
using UnityEngine;

[System.Serializable]
public class ScaleAspectFitSetting {
    public enum Operator { GreaterThan, LessThan }

    public Operator comparison;

    public float aspectRatio;
    public float stretch;

    public Vector3 translate;

    public bool breakIfMatched;

    public GameObject[] objects;

    /// <summary>
    /// Equal ratios never match; 1920x1080 gives 1.78, so GreaterThan 1.5 matches.
    /// </summary>
    public bool Match(float width, float height)
    {
        float currentAspectRatio = width / height;

        switch (comparison)
        {
            case Operator.GreaterThan:
                return currentAspectRatio > aspectRatio;
            case Operator.LessThan:
                return currentAspectRatio < aspectRatio;
            default:
                return false;
        }
    }
}
