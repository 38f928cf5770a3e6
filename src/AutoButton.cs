/*
 * Swaps the sprite on this object's Image to match auto mode. The off sprite shows while auto is
 * on, and the auto sprite shows while it is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoButton : MonoBehaviour {

    public Sprite AutoChangeSprite;
    public Sprite OffAutoChangeSprite;

    // Use this for initialization
    void Start () {	
	}
	
	// Update is called once per frame
	void Update () {
	}
    
    public void ChangeButtonStatus(bool isAuto)
    {
        // The Image is looked up on every call, so this object must carry one.
        Image myImage = this.gameObject.GetComponent<Image>();

        if (isAuto)
        {
            myImage.sprite = OffAutoChangeSprite;
        }
        else
        {
            myImage.sprite = AutoChangeSprite;
        }
    }
}
