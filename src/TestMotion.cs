/*
 * Wires six debug buttons to animations. Start finds each UIButton by its GameObject name and
 * registers a handler on its onClick. Each handler looks up the Lancer01 object and plays one
 * Animator state by name. All those objects must exist under these exact names when Start runs or
 * a handler is clicked, since a failed Find makes GetComponent throw.
 */
using UnityEngine;
using Aries.SceneManager;

public class TestMotion : MonoBehaviour {
	public UIButton Atk;
	public UIButton Skill;
	public UIButton Arts;
	public UIButton Heal;
	public UIButton Up;
	public UIButton Down;

	void Start () {
		
		// Each public field is overwritten here, so a button set in the Inspector is replaced by
		// the one found by name.
		Atk = GameObject.Find ("atk").GetComponent<UIButton> ();
		EventDelegate.Add (Atk.onClick, attackTest);

		Skill = GameObject.Find ("skill").GetComponent<UIButton> ();
		EventDelegate.Add (Skill.onClick, skillTest);

		Arts = GameObject.Find ("arts").GetComponent<UIButton> ();
		EventDelegate.Add (Arts.onClick, artsTest);

		Heal = GameObject.Find ("heal").GetComponent<UIButton> ();
		EventDelegate.Add (Heal.onClick, healTest);

		Up = GameObject.Find ("up").GetComponent<UIButton> ();
		EventDelegate.Add (Up.onClick, upTest);

		Down = GameObject.Find ("down").GetComponent<UIButton> ();
		EventDelegate.Add (Down.onClick, downTest);
	}

	void Update () {
	
	}

	/// <summary>
	/// Lancer01 is looked up again on every click rather than stored, so a replacement object with
	/// that name is picked up.
	/// </summary>
	void attackTest(){
		Animator ani = GameObject.Find ("Lancer01").GetComponent<Animator> ();
		ani.Play ("front_attack");
	}

	void skillTest(){
		Animator ani = GameObject.Find ("Lancer01").GetComponent<Animator> ();
		ani.Play ("front_skill");
	}

	void artsTest(){
		Animator ani = GameObject.Find ("Lancer01").GetComponent<Animator> ();
		ani.Play ("art_start");
	}

	void healTest(){
		Animator ani = GameObject.Find ("Lancer01").GetComponent<Animator> ();
		ani.Play ("healing");
	}

	void upTest(){
		Animator ani = GameObject.Find ("Lancer01").GetComponent<Animator> ();
		ani.Play ("status_up");
	}

	void downTest(){
		Animator ani = GameObject.Find ("Lancer01").GetComponent<Animator> ();
		ani.Play ("status_down");
	}
}
