/*
 * Wraps the Animator on this object to play ally buff and recover effects. Start caches the
 * Animator, so neither play method works before Start has run.
 */
using UnityEngine;

namespace SingleCampaign
{
    public class AllyActionPlayer : MonoBehaviour
    {

        //初期化
        public bool IsFinal = false;
        private Animator playController;

        void Start()
        {
            //各コンポーネントの取得と保存
            playController = this.GetComponent<Animator>();
        }

        void Update()
        {
        }

        public void PlayBuff()
        {
            playController.Play(string.Empty);
        }

        public void PlayRecover()
        {
            playController.Play(string.Empty);
        }
    }
}
