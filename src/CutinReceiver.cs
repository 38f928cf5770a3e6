/*
 * Passes the end of a skill cut-in to whichever action splitter started it. Callers set
 * SkillStarter first; CutinEnd then calls EndFirstAction on the first splitter component found on
 * that object.
 */
using UnityEngine;

public class CutinReceiver : MonoBehaviour {
    GameObject skillStarter;
    GameObject attackEffect;

    public GameObject SkillStarter {
        get {
            return this.skillStarter;
        }

        set {
            skillStarter = value;
        }
    }

    // Use this for initialization
    void Start () {
    
    }
    
    // Update is called once per frame
    void Update () {
    
    }

    public void CutinEnd(){
        // With no starter set, the call only logs and nothing resumes.
        if (skillStarter == null) {
            Debug.Log ("cant_skill_play!");
            return;
        }
        Debug.Log ("skill_play!");
        // Checked in a fixed order, and only the first splitter type found is notified; an object
        // with none of the four is ignored.
        if (skillStarter.GetComponent<ActionSpliter> () != null) {
            skillStarter.GetComponent<ActionSpliter> ().EndFirstAction ();
        } else if (skillStarter.GetComponent<BackActionSpliter> () != null) {
            skillStarter.GetComponent<BackActionSpliter> ().EndFirstAction ();
        } else if (skillStarter.GetComponent<SoloActionSpliter> () != null) {
            skillStarter.GetComponent<SoloActionSpliter> ().EndFirstAction ();
        } else if (skillStarter.GetComponent<PVActionSpliter> () != null) {
            skillStarter.GetComponent<PVActionSpliter> ().EndFirstAction ();
        }
    }
}
