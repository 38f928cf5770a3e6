/*
 * Cuts a unit texture into animation frames, one per SoldierRect, and hands the frame array and
 * this object's SpriteRenderer to FrameOrder. The second frame is kept as the icon. solRect and
 * unitImg must be set before Start runs.
 */
using UnityEngine;
using System.IO;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class NewShingunTutorialPlayerLoad : MonoBehaviour
{
    public Texture2D unitImg;
    public List<SoldierRect> solRect;
    public Sprite IconImg;


    /// <summary>
    /// Start Method
    /// </summary>
    private void Start()
    {
        SetSprite();
    }

    /// <summary>
    /// Update Method
    /// </summary>
    private void Update()
    {

    }

    /// <summary>
    /// 切り抜き反映用
    /// </summary>
    public void SetSprite()
    {
        Sprite sp;
        var spriteArray = new Sprite[solRect.Count];
        int arrayLength = solRect.Count;

        int rectX;
        int rectY;
        float pivotX;
        float pivotY;
        int width;
        int height;

        for (int i = 0; i < arrayLength; i++)
        {
            rectX = solRect[i].RectX;
            rectY = solRect[i].RectY;
            pivotX = solRect[i].PivotX;
            pivotY = solRect[i].PivotY;
            width = solRect[i].Width;
            height = solRect[i].Height;

            // Each rectangle becomes one frame at 280 pixels per unit; the pivot is given as a
            // fraction of the frame, so 0.5, 0.5 is its centre.
            sp = Sprite.Create(unitImg
            , new Rect(rectX, rectY, width, height)
            , new Vector2(pivotX, pivotY), 
            280f);

            spriteArray[i] = sp;

        }

        GetComponent<FrameOrder>().Sol = spriteArray;
        GetComponent<FrameOrder>().SP_R = GetComponent<SpriteRenderer>();

        // The second rectangle becomes the icon, so at least two rectangles are needed.
        IconImg = spriteArray[1];
    }
}
