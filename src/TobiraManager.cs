/*
 * Shows or opens one of two doors: the gold door when door_status is 1 and the normal door for any
 * other value. Showing activates the door's GameObject, and opening fires the "done" trigger on
 * that door's Animator.
 */
using UnityEngine;

public class TobiraManager : MonoBehaviour {
    public GameObject tobira_nomal;
    public GameObject tobira_gold;

    public void showTobira(int door_status) {
        if (door_status == 1) {
            showTobiraGold();
        } else {
            showTobiraNomal();
        }
    }

    public void openTobira(int door_status) {
        if (door_status == 1) {
            openTobiraGold();
        } else {
            openTobiraNomal();
        }
    }

    private void showTobiraNomal()
    {
        tobira_nomal.SetActive(true);
    }

    private void showTobiraGold() {
        tobira_gold.SetActive(true);
    }

    private void openTobiraNomal() {
        tobira_nomal.GetComponent<Animator>().SetTrigger("done");
    }

    private void openTobiraGold() {
        tobira_gold.GetComponent<Animator>().SetTrigger("done");
    }
}
