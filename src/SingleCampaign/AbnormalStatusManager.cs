/*
 * Keeps one instance of each status-effect action, keyed by its type name, and passes timer ticks
 * and fact updates on to all of them. A single scene-wide manager is created under a given parent.
 * Awake registers the ten actions, so the dictionary is filled before any broadcast or lookup.
 * Callers fetch a specific action by its class through GetStateAction.
 */
using System;
using System.Collections.Generic;
using SingleCampaign.Structure;
using Jitai.TimeSignal;

using UnityEngine;

namespace SingleCampaign
{
    public class AbnormalStatusManager : MonoBehaviour
    {
        // static instance
        private static AbnormalStatusManager instance;
        public static AbnormalStatusManager Instance { get { return instance; } }

        /// <summary>
        /// Any existing manager's object is destroyed first, so only the newest one stays.
        /// AddComponent runs Awake, which sets instance and builds the actions.
        /// </summary>
        public static void CreateInstance(GameObject parentObject)
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
            }

            GameObject instanceObject =
              new GameObject("AbnormalStatusManager");
            instanceObject.transform.parent = parentObject.transform;
            instance = instanceObject.AddComponent<AbnormalStatusManager>();
        }

        // state action container
        public Dictionary<string, AbstractStateAction> stateActions;

        private void addAction(AbstractStateAction action)
        {
            string key = action.GetType().Name;
            // Dictionary.Add throws on a duplicate key, so two actions of the same class cannot
            // both be registered.
            stateActions.Add(key, action);
        }

        private void eachStateActions(Action<AbstractStateAction> eachAction)
        {
            // The keys are copied to an array first, so the loop does not enumerate the dictionary
            // itself while the callbacks run.
            string[] keys = new string[stateActions.Count];
            stateActions.Keys.CopyTo(keys, 0);

            if (keys == null)
                return;

            for (int i = 0; i < keys.Length; i++)
            {
                eachAction.Invoke(stateActions[keys[i]]);
            }
        }

        void Awake()
        {
            instance = this;
            stateActions = new Dictionary<string, AbstractStateAction>();

            // init state action
            addAction(new ConfusionStateAction());
            addAction(new ParalysisStateAction());
            addAction(new PoisonStateAction());
            addAction(new HealingStateAction());
            addAction(new BlindnessStateAction());
            addAction(new ActionSpeedStateAction());
            addAction(new SpSpeedStateAction());
            addAction(new UAttackGuageStateAction());
            addAction(new DamageQuantityUpStateAction());
            addAction(new DamageQuantityCutStateAction());
        }

        void Start()
        {
        }

        public void EventTimer_OnTick()
        {
            eachStateActions((obj) => { obj.EventTimer_OnTick(); });
        }

        // SkillAttackFactInfoの情報を反映
        public void UpdateSkillFactInfo(SkillAttackFactInfo info)
        {
            eachStateActions((obj) => { obj.ApplySkillFact(info); });
        }

        // InitializeFactInfoの情報を反映
        public void UpdateInitializeFactInfo(InitializeFactInfo info)
        {
            eachStateActions((obj) => { obj.ApplyInitializeFact(info); });
        }

        // Get StateAction
        public T GetStateAction<T>() where T : AbstractStateAction
        {
            // Keys are unqualified type names, so T must be the exact registered class; a base or
            // unregistered type returns null.
            string key = typeof(T).Name;
            if (!stateActions.ContainsKey(key))
                return null;

            return (T)stateActions[key];
        }
    }
}
