/*
 * When the scene starts, parses the JSON field as an array of frame descriptions, each with a rect
 * (x, y), a pivot (x, y), a width and a height. It then reads the PNG for a fixed job name from
 * persistent storage and cuts one sprite per description. The resulting sprite array and Job's
 * SpriteRenderer are handed to the FrameOrder component on Job.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System.IO;
using System;
using Aries.FileManager;

public class SoldierTest : MonoBehaviour {

    public GameObject TestObject;

    public GameObject Job;

	public string JSON;

	private List<SoldierRect> solRect = new List<SoldierRect>();

    private void Start()
    {
        // The file read is unity_files/job/job003.png under the persistent data path.
        string job = "job003";

        JSONArray data = JSONArray.Parse(JSON);


        for (int i=0; data.Length>i; i++)
        {
            SoldierRect soldier = new SoldierRect();

            // Numbers are cast to int, so any fractional rect or size value is truncated.
            soldier.RectX = (int)data[i].Obj.GetObject("rect").GetNumber("x");
            soldier.RectY = (int)data[i].Obj.GetObject("rect").GetNumber("y");
            soldier.PivotX = (float)data[i].Obj.GetObject("pivot").GetNumber("x");
            soldier.PivotY = (float)data[i].Obj.GetObject("pivot").GetNumber("y");
            soldier.Width = (int)data[i].Obj.GetNumber("width");
            soldier.Height = (int)data[i].Obj.GetNumber("height");

            solRect.Add(soldier);

        }


		string path2 = FileManager.GetPersistentDataPath(StringUtil.CombinePath("unity_files", "job", job+".png"));
        Debug.Log(path2);

        Texture2D texture = this.ReadTexture(path2, 1024, 1024);

        SetSprite(texture);


    }

    private void Update()
    {

    }

    public void SetSprite(Texture2D texture)
    {
        Sprite sprite;

        int cnt = solRect.Count;
        Sprite[] sprites = new Sprite[cnt];

        for(int i=0; cnt > i; i++)
        {
            int rectX = solRect[i].RectX;
            int rectY = solRect[i].RectY;
            float pivotX = solRect[i].PivotX;
            float pivotY = solRect[i].PivotY;
            int width = solRect[i].Width;
            int height = solRect[i].Height;

            // Each rect is in texture pixels with its origin at the texture's bottom-left, and
            // must fit inside the loaded image. Sprites use 280 pixels per unit.
            sprite = Sprite.Create(texture, new Rect(rectX, rectY, width, height), new Vector2(pivotX, pivotY), 280.0f);
            sprites[i] = sprite;
        }

        // Job must have both FrameOrder and SpriteRenderer components; the FrameOrder is looked up
        // twice, once for each assignment.
        Job.GetComponent<FrameOrder>().Sol = sprites;
        Job.GetComponent<FrameOrder>().SP_R = Job.GetComponent<SpriteRenderer>();


    }

    private byte[] ReadPngFile(string path)
    {
        byte[] bin;

        // A missing file makes the FileStream constructor throw. Start does not catch it.
        using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            BinaryReader binaryReader = new BinaryReader(fileStream);

            bin = binaryReader.ReadBytes(Convert.ToInt32(binaryReader.BaseStream.Length));

            binaryReader.Close();
        }

        return bin;
    }

    private Texture2D ReadTexture(string path, int width, int height)
    {
        byte[] readBinary = ReadPngFile(path);

        // LoadImage resizes the texture to the PNG's own dimensions, so 1024 by 1024 is only the
        // starting size.
        Texture2D tex = new Texture2D(width, height);

        tex.LoadImage(readBinary);

        return tex;
    }

}
