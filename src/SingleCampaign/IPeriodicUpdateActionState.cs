namespace SingleCampaign
{
    /// <summary>
    /// A status action that acts on its units every status_update_sec seconds.
    /// </summary>
    public interface IPeriodicUpdateActionState
    {
        void PeriodicEventAction_ForMember(double usolo_battle_user_data_id, StateActionSubject targetSubject);

        void PeriodicEventAction_ForEnemy(double usolo_battle_enemy_data_id, StateActionSubject targetSubject);
    }
}
