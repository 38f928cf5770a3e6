/*
 * Forwards a submit event on this object to manager.Send.
 */
using UnityEngine.EventSystems;


public class GVGChatEventListener : UnityEngine.MonoBehaviour, ISubmitHandler
{
    public GVGChatManager manager;

    public void OnSubmit(BaseEventData eventData)
    {
        manager.Send();
    }
}
