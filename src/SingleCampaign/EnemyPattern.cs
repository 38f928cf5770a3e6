/*
 * Builds eight lists of enemy placement positions from the JSON text in TestJson. Init parses that
 * text, creates a fresh list for each of the keys "pt1" to "pt8", and fills each list with ptSet.
 * ptSet reads the first element of the parsed array. Each entry becomes an EnemyPosition that
 * starts unplaced, holding its x and y coordinates and a boss flag.
 */
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

namespace SingleCampaign
{
	public class EnemyPattern : MonoBehaviour
	{
		/*以下テスト用プロパティ*/
		public string TestJson;
		/// <summary>
		/// Holds the parsed TestJson; only its first element is ever read.
		/// </summary>
		private JSONArray ptJson;
		public List<EnemyPosition> Pt1;//敵４体
		public List<EnemyPosition> Pt2;//敵4体
		public List<EnemyPosition> Pt3;//敵4体
		public List<EnemyPosition> Pt4;//敵4体
		public List<EnemyPosition> Pt5;//敵4体
		public List<EnemyPosition> Pt6;//敵4体
		public List<EnemyPosition> Pt7;//敵4体
		public List<EnemyPosition> Pt8;//敵4体
		public void Init(Structure.EnemyInfo[] list)
		{
			// Parsing must come before the ptSet calls, because ptSet reads ptJson.
			ptJson = JSONArray.Parse(TestJson);
			//List設定
			Pt1 = new List<EnemyPosition>();
			Pt2 = new List<EnemyPosition>();
			Pt3 = new List<EnemyPosition>();
			Pt4 = new List<EnemyPosition>();
			Pt5 = new List<EnemyPosition>();
			Pt6 = new List<EnemyPosition>();
			Pt7 = new List<EnemyPosition>();
			Pt8 = new List<EnemyPosition>();

			ptSet("pt1", Pt1);//pt1
			ptSet("pt2", Pt2);//pt2
			ptSet("pt3", Pt3);//pt3
			ptSet("pt4", Pt4);//pt4
			ptSet("pt5", Pt5);//pt5
			ptSet("pt6", Pt6);//pt6
			ptSet("pt7", Pt7);//pt7
			ptSet("pt8", Pt8);//pt8
		}

		/// <summary>
		/// Appends one EnemyPosition to pt_list for each element of the array named pt in the first
		/// JSON object. The coordinates come from the keys "rext_x" and "rect_y", and the flag
		/// comes from "is_boss".
		/// </summary>
		private void ptSet(string pt, List<EnemyPosition> pt_list)
		{
			for (int i = 0; i < ptJson[0].Obj.GetArray(pt).Length; i++)
			{
				var enemy_pos = new EnemyPosition();//敵の位置情報用（初期値ふくめて）
				var enemy_pos_element = ptJson[0].Obj.GetArray(pt);
				enemy_pos.IsSetted = false; //スライム配置完了判定用　configで指定するまでは正座しない
				enemy_pos.RectX = enemy_pos_element[i].Obj.GetNumber("rext_x");//x座標
				enemy_pos.RectY = enemy_pos_element[i].Obj.GetNumber("rect_y");//y座標
				enemy_pos.IsBoss = enemy_pos_element[i].Obj.GetBoolean("is_boss");//ボス判定フラグ
				pt_list.Add(enemy_pos);
			}
		}
	}

	/// <summary>
	/// 配置位置のデータクラス
	/// </summary>
	public class EnemyPosition
	{
		/*プロパティ*/
		private bool isSetted;//配置済みか
		private double rectX;//configに指定されたｘ座標
		private double rectY;//configに指定されたｙ座標
		private bool isBoss;//ボスが配置対象かどうか

		/*プロパティ*/
		public bool IsSetted { get { return isSetted; } set { isSetted = value; } }
		public double RectX { get { return rectX; } set { rectX = value; } }
		public double RectY { get { return rectY; } set { rectY = value; } }
		public bool IsBoss { get { return isBoss; } set { isBoss = value; } }
	}
}
