/*
 * Forwards uGUI pointer events on this object (click, down, up, enter and exit) to UnityEvents set
 * in the inspector. It gives each event its own hook. The EventSystem calls each handler, which
 * only invokes the matching event and ignores the event data.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// UGUIのボタンをタップしたときに反応するAPIがないので、
/// MonoBehaviourから継承して、UGUIのEventTriggerの戦わりになるスクリプト
/// </summary>
public class UGUIEventTriger : MonoBehaviour,  IPointerClickHandler, IPointerDownHandler,  IPointerExitHandler, IPointerEnterHandler, IPointerUpHandler
{
    /// <summary>
    /// Each event is created where it is declared, so Invoke has a valid list even when nothing is
    /// assigned in the inspector.
    /// </summary>
    [SerializeField]
    private UnityEvent onClick = new UnityEvent();

    [SerializeField]
    private UnityEvent onDown = new UnityEvent();

    [SerializeField]
    private UnityEvent onEnter = new UnityEvent();

    [SerializeField]
    private UnityEvent onUp = new UnityEvent();

    [SerializeField]
    private UnityEvent onExit = new UnityEvent();

        /// <summary>
        /// A click arrives only when press and release happen on this same object; onDown and onUp
        /// fire separately for each half.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
   	        onClick.Invoke();
        }


 	    public void OnPointerDown(PointerEventData eventData)
        { 
            onDown.Invoke();
        }

        public void OnPointerEnter(PointerEventData eventData)
        { 
            onEnter.Invoke();
        }    

        public void OnPointerUp(PointerEventData eventData)
        { 
            onUp.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            onExit.Invoke();
        }
}
