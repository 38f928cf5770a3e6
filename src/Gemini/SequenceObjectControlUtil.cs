using System;
using System.Collections;

using UnityEngine;


namespace Gemini
{
	public class SequenceObjectControlUtil:MonoBehaviour
	{
		/// <summary>
		/// Actions when animation end.
		/// if you set animator, you become ability of calling animation end motoion.
		/// </summary>
		/// <param name="onEndedAction">On ended action.</param>
		public void ActionWhenAnimationEnd(Action<GameObject> onEndedAction)
		{
            // Needs an Animator on this same object.
            Animator animator = gameObject.GetComponent<Animator>();
			StartCoroutine(waitDelay(animator, onEndedAction));
		}


        public void DestoryWhenAnimationEnd()
        {
            ActionWhenAnimationEnd((GameObject obj)=>{
                // Hides the object at once, because Destroy takes effect only later in the frame.
                obj.SetActive(false);
                UnityEngine.Object.Destroy(obj);
            });
        }

        IEnumerator waitDelay(Animator targetAnim, Action<GameObject> onEndedAction)
        {
            // Waits to the end of the frame so the state read below is the one the animator has
            // entered this frame.
            yield return new WaitForEndOfFrame();

            AnimatorStateInfo currentState = targetAnim.GetCurrentAnimatorStateInfo(0);
            // Waits one length of the current layer 0 state.
            yield return new WaitForSeconds(currentState.length);

            onEndedAction(gameObject);
        }
    }
}
