/*
 * Pairs a card URL with its Unity Sprite, and Destroy frees that sprite through Unity's
 * Object.Destroy.
 */
using UnityEngine;

class CardImgData
{
    private string cardUrl;

    public string CardUrl{
        get{ return cardUrl; }
        set{ cardUrl = value; }
    }

    private Sprite cardImg;

    public Sprite CardImg{
        get { return cardImg; }
        set { cardImg = value; }
    }

    public void Destroy()
    {
        Object.Destroy(cardImg);
    }

}
