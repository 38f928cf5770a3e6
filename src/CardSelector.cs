/*
 * Lets the player pick one of five cards by clicking. On a left mouse press it turns the cursor
 * into a world point with the assigned camera, checks for a 2D collider there, and treats the
 * parent of the collider that was hit as the card wrapper. targetSelect then puts all five cards
 * from the shared Main on the baseline and raises only the chosen one, so exactly one card shows
 * as selected.
 */
using UnityEngine;

public class CardSelector : MonoBehaviour {
    public Camera S_Camera;
    Main main;
    // Use this for initialization
    void Start () {
        main = GameObject.Find("GameManager").GetComponent<Main>();
    }

    // Update is called once per frame
    void Update () {
        if (Input.GetMouseButtonDown(0)){
            // The Vector3 result is narrowed to Vector2, which drops depth, so the 2D physics
            // queries below only use x and y.
            Vector2 touchPoint = S_Camera.ScreenToWorldPoint(Input.mousePosition);
            Collider2D hitCheck = Physics2D.OverlapPoint(touchPoint);

            if (hitCheck){
                RaycastHit2D hit = Physics2D.Raycast(touchPoint, -Vector2.up);
                if (hit){
                    Debug.Log("hit object is " + hit.collider.gameObject.name);
                    // The collider is expected to sit on a child of the card wrapper; the parent
                    // is what moves and what carries CardParam.
                    GameObject hitObj = hit.collider.gameObject.transform.parent.gameObject;
                    targetSelect(hitObj);
                }
            }
        }
    }

    void targetSelect(GameObject card_wrapper){
        // All five cards go back to local y 0 first so the previously raised card drops, then the
        // chosen wrapper is raised to y 0.1; x never changes.
        main.Card1.transform.localPosition = new Vector2(main.Card1.transform.localPosition.x, 0);
        main.Card2.transform.localPosition = new Vector2(main.Card2.transform.localPosition.x, 0);
        main.Card3.transform.localPosition = new Vector2(main.Card3.transform.localPosition.x, 0);
        main.Card4.transform.localPosition = new Vector2(main.Card4.transform.localPosition.x, 0);
        main.Card5.transform.localPosition = new Vector2(main.Card5.transform.localPosition.x, 0);
        card_wrapper.transform.localPosition = new Vector2(card_wrapper.transform.localPosition.x, 0.1f);
        Debug.Log(card_wrapper.GetComponent<CardParam>().CardMstId);
    }

}
