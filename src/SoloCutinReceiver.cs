/*
 * Receives the end of a cut-in and hands control back to SoloMain. Start looks up SoloMain on the
 * GameManager object. CutinEnd then calls its ExeActionSpliter with both flags false. SkillStarter
 * and SkillNo are plain stored values that nothing in this class reads.
 */
using UnityEngine;

public class SoloCutinReceiver : MonoBehaviour
{
	/*======================================================*/
	//フィールド
	private GameObject skillStarter;
	private GameObject attackEffect;
	//Gameobjectに付与された責任者SoloMainへの参照
	private SoloMain mainClass;
	private string skillNo;
	
	/*======================================================*/
	
	/*フィールドのゲッター・セッター*/
	public GameObject SkillStarter {
		get {
			return this.skillStarter;
		}
		set {
			skillStarter = value;
		}
	}
 	
	public string SkillNo {
		get {
			return this.skillNo;
		}
		set {
			skillNo = value;
		}
	}
	
	/*======================================================*/
	
	// Use this for initialization
	void Start ()
	{
		mainClass = GameObject.Find ("GameManager").GetComponent<SoloMain> ();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	/*======================================================*/
	
	//アニメーションの終了に伴い所定処理を送るメソッド
	public void CutinEnd ()
	{
		// Depends on Start having run first; before that mainClass is still unset.
		mainClass.ExeActionSpliter (false, false);
	}
}
