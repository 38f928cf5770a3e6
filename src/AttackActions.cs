/*
 * Turns front and rear attack button presses into requests on the shared JsonHolder, choosing the
 * request by the current siege mode. Initialize must run before either press handler, because it
 * fills connector, uiObjects and setSiegeData, which the handlers use without null checks.
 */
using UnityEngine;

public class AttackActions : MonoBehaviour {

    private UIBtnObjects uiObjects;
    private SetSiegeData setSiegeData;
    private JsonHolder connector;

	// Use this for initialization
	void Start () {
	}

    /// <summary>
    /// The holder is found by the scene object name "JsonDataHolder", and the siege data comes from
    /// the sibling UIBtnObjects component.
    /// </summary>
    public void Initialize(){
        connector = GameObject.Find("JsonDataHolder").GetComponent<JsonHolder>();
        uiObjects = GetComponent<UIBtnObjects>();
        setSiegeData = uiObjects.G_SetSiegeData;
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Mode 1 sends "attack" and mode 2 sends "siege_attack". Any other mode only logs, and the
    /// buttons stay enabled because BtnDisable runs only after a request is sent.
    /// </summary>
    public void FrontAttackPush(){
        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
        if(setSiegeData.SiegeParam.SiegeMode == 1){
            connector.AttackActionReceiver("attack");
            uiObjects.BtnDisable();
        }else if(setSiegeData.SiegeParam.SiegeMode == 2){
            Debug.Log("siege_attack");
            connector.AttackActionReceiver("siege_attack");
            uiObjects.BtnDisable();
        }else{
            Debug.Log("not_attack");
        }
    }

    /// <summary>
    /// Uses the same mode mapping as FrontAttackPush, so both buttons send identical requests.
    /// </summary>
    public void RearAttackPush(){
        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
        Debug.Log("push");
        if(setSiegeData.SiegeParam.SiegeMode == 1){
            connector.AttackActionReceiver("attack");
            uiObjects.BtnDisable();
        }else if(setSiegeData.SiegeParam.SiegeMode == 2){
            Debug.Log("siege_attack");
            connector.AttackActionReceiver("siege_attack");
            uiObjects.BtnDisable();
        }else{
            Debug.Log("not_attack");
        }
    }
}
