/*
 * Flies a UI ball on a curved path to a slip icon. After a 0.5 s pause it gets a speed of 1.5
 * toward the target plus a sideways push of 1. FixedUpdate then applies a constant opposite force
 * so the path bends back. After the straight-line travel time it spawns the effect, shows the
 * icon, plays the count animation and destroys itself. Nothing starts until Init is called.
 */
using UnityEngine;
using System.Collections;

public class OmikujiGetBall : MonoBehaviour {

	public Rigidbody Rb;
	public GameObject GetEffectPref;
	private GameObject getPointIcon;
	Vector3 destPos;
	[System.NonSerialized]
	public GameObject CanvasObj;
	private float easeAccel = 1f;
	private OmikujiCollect omikujiCollect;
	private float curveAccel = 0;

	Vector3 cross;

	public void Init(Vector3 destPos, GameObject CanvasObj, GameObject getPointIcon, OmikujiCollect oc)
	{
		this.destPos = destPos;
		this.CanvasObj = CanvasObj;
		this.getPointIcon = getPointIcon;
		omikujiCollect = oc;
		StartCoroutine (startWait());
	}

	IEnumerator startWait()
	{
		yield return new WaitForSeconds(0.5f);
		//初期速度
		Rb.velocity = (destPos - transform.position).normalized * 1.5f;
		float arriveTime = Vector3.Distance (destPos, transform.position) / Rb.velocity.magnitude;

		cross = Vector3.Cross(Rb.velocity, Vector3.forward).normalized * 1f;
		// With a body mass of 1, the reverse pull of 2 / arriveTime turns the sideways speed from
		// +1 to −1 over arriveTime. The sideways offset is then back to zero on arrival.
		curveAccel = (cross.magnitude * 2) / (arriveTime);
		Rb.velocity += cross;
		cross = -cross.normalized * curveAccel;
		StartCoroutine(approach(arriveTime));
	}
	
	IEnumerator approach(float arriveTime)
	{
		// Arrival is timed, not detected: the ball is removed after arriveTime wherever physics
		// has put it.
		yield return new WaitForSeconds(arriveTime);
		GameObject GetEff;
		GetEff = Instantiate (GetEffectPref) as GameObject;
		GetEff.transform.SetParent(CanvasObj.transform, false);
		GetEff.transform.position = destPos;
		GetEff.transform.localScale = GetEffectPref.transform.localScale;
		getPointIcon.SetActive (true);
		omikujiCollect.takeOmikujiNumDisp (true);
		Destroy (this.gameObject);
	}

	void FixedUpdate()
	{
		//曲がる強さ
		
		Rb.AddForce(cross);
	}

	void Start () {
	}
	
	void Update () {
	}
}
