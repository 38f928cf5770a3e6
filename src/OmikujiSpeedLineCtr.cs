/*
 * A speed line with random alpha between 0.2 and 1 that moves left at 8–12 units/s and is
 * destroyed after one second.
 */
using UnityEngine;

public class OmikujiSpeedLineCtr : MonoBehaviour {

	private float moveSpeed = 0f;

	void Start () {
		Destroy(this.gameObject, 1f);
		GetComponent<SpriteRenderer> ().color = new Color (1, 1, 1, Random.Range (0.2f, 1f));
		moveSpeed = 10f * Random.Range (0.8f, 1.2f);
	}
	
	void Update () {
		transform.position += Vector3.left * moveSpeed * Time.deltaTime;
	}
}
