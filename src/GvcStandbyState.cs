/*
 * When an Animator state using this behaviour is entered, the animator's speed is set from the
 * parent GvcEnemy's SpeedForStandby, doubled while IsAnger is true (1.5 becomes 3). Without a
 * GvcEnemy, the speed is left unchanged.
 */
using UnityEngine;

public class GvcStandbyState : StateMachineBehaviour {
  
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        GvcEnemy enemy = animator.gameObject.GetComponentInParent<GvcEnemy>();
        if (enemy != null)
        {
            if (enemy.IsAnger)
            {
                animator.speed = enemy.SpeedForStandby * 2;
            }
            else
            {
                animator.speed = enemy.SpeedForStandby;
            }
        }
    }
}
