/*
 * On Start, applies each setting whose rule matches the current screen, in array order; the
 * effects of matched settings add up unless a matched setting has breakIfMatched set.
 */
using UnityEngine;

public class ScaleAspectFitter : MonoBehaviour {

    public ScaleAspectFitSetting[] settings;

	// Use this for initialization
	void Start () {
        this.Fit();
	}

    public void Fit()
    {
        if (settings.Length == 0)
        {
            return;
        }

        for (int i = 0; i < settings.Length; i++)
        {
            ScaleAspectFitSetting setting = settings[i];

            if (setting.Match(Screen.width, Screen.height))
            {
                for (int j = 0; j < setting.objects.Length; j++)
                {
                    GameObject preset = setting.objects[j];

                    Transform objTransform = preset.GetComponent<Transform>();

                    Vector3 orig = objTransform.localScale;
                    float stretch = setting.stretch;
                    // Only x and y are multiplied and z is kept, and translate is added to the
                    // local position, so calling Fit twice with stretch 1.2 gives a scale of 1.44.
                    objTransform.localScale = new Vector3(orig.x * stretch, orig.y * stretch, orig.z);

                    Vector3 newPos = objTransform.localPosition + setting.translate;

                    objTransform.localPosition = newPos;
                }

                if (setting.breakIfMatched)
                {
                    break;
                }
            }
        }
    }
}
