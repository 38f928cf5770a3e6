/*
 * Walks the boss objects BossAnim_001 to BossAnim_050 and adds UI to each one. Start places a copy
 * of the StatuIcons prefab beside every boss's Name label, and SecondHPSet, when called, adds a
 * second bar image behind each boss's HP gauge. Every boss in that range must exist with the
 * expected child names.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjEdit : MonoBehaviour {
    

    public GameObject StatuIcons;

	// Use this for initialization
	void Start () {
	    Iconset();
	}

    public void SecondHPSet() {
        for (int i = 1; i <= 50; i++) {

           
            // The "000" format pads the index to three digits, so i = 7 looks up "BossAnim_007".
            GameObject BossObject = GameObject.Find("BossAnim_" + i.ToString("000"));
            Transform hpObject = BossObject.transform.FindChild("HP").FindChild("HPBG").FindChild("hpGuage");

            RectTransform fixRect = hpObject.GetComponent<RectTransform>();

            fixRect.anchorMax = new Vector2(0f, 0.5f);
            fixRect.anchorMin = new Vector2(0f, 0.5f);
            fixRect.pivot = new Vector2(0f, 0.5f);

            GameObject SecondObject = new GameObject("SecondBar");
            SecondObject.transform.SetParent(BossObject.transform.FindChild("HP").FindChild("HPBG").transform);

            SecondObject.AddComponent<Image>();

            RectTransform rect = SecondObject.GetComponent<RectTransform>();
            rect.anchorMax = new Vector2(0f, 0.5f);
            rect.anchorMin = new Vector2(0f, 0.5f);
            rect.pivot = new Vector2(0f, 0.5f);
            rect.sizeDelta = new Vector2(107f, 11f);

            rect.position = fixRect.position;
            rect.localScale = new Vector2(1f, 1f);
            // Index 0 puts the new bar first among HPBG's children, so it draws beneath the gauge
            // at index 1.
            SecondObject.transform.SetSiblingIndex(0);
            hpObject.transform.SetSiblingIndex(1);

        }
    }

    public void Iconset() {

        for (int i = 1; i <= 50; i++)
        {


            GameObject StatusIcon = Object.Instantiate(StatuIcons);
            GameObject BossObject = GameObject.Find("BossAnim_" + i.ToString("000")).transform.gameObject;
            StatusIcon.transform.SetParent(BossObject.transform, false);
            // Offsets the icon from the Name label's anchored position; a label at (10, 20) puts
            // the icon at (75, 101).
            StatusIcon.GetComponent<RectTransform>().anchoredPosition = new Vector2( (BossObject.transform.FindChild("Name").transform.GetComponent<RectTransform>().anchoredPosition.x+65),( BossObject.transform.FindChild("Name").transform.GetComponent<RectTransform>().anchoredPosition.y+81));



        }

    }

    // Update is called once per frame
    void Update () {
	
	}
}
