/*
 * Plays the enemy_damaged animator state whenever other code sets start_value to 3. Callers can
 * also stop or play the legacy Animation of any active object by its name.
 */
using UnityEngine;

public class PlayNextEnemyAnimation : MonoBehaviour {

	public int start_value;
	public int stop_value;

	// Use this for initialization
	void Start () {
		start_value = 0;
		stop_value = 0;
	}

	private void enemyDamaged()
	{
		GetComponent<Animator> ().Play ("enemy_damaged");
		// Resetting to 0 makes each set to 3 trigger the animation once instead of every frame.
		start_value = 0;
	}

	// Update is called once per frame
	void Update () {
		if (start_value == 3) {
			enemyDamaged ();
		}
	}

	public void stopGameObjectAnimation(string gameObjectNameToStop)
	{
		GameObject.Find (gameObjectNameToStop).GetComponent<Animation> ().Stop ();
	}

	public void playGameObjectAnimation(string gameObjectNameToPlay)
	{
		GameObject.Find (gameObjectNameToPlay).GetComponent<Animation> ().Play ();
	}

}
