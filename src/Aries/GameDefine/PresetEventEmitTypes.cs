namespace Aries.GameDefine
{
    /// <summary>
    /// Events that the reflector server sends on its own account, whatever the game.
    /// </summary>
    public enum PresetEventEmitTypes
    {
        DumpMessage,
        CauseError,
        RoomJoinResult,
        DisconnectMember,
        ReflectorResponseOnChange_,
        ReflectorResponseSetSharedStorage,
    }

    /// <summary>
    /// The event name the reflector sends for each preset event.
    /// </summary>
    public static class PresetEventEmitTypesExtension
    {
        public static string RegisterEventName(this PresetEventEmitTypes type)
        {
            switch (type)
            {
                case PresetEventEmitTypes.DumpMessage:
                    return "dump_message";
                case PresetEventEmitTypes.CauseError:
                    return "cause_error";
                case PresetEventEmitTypes.RoomJoinResult:
                    return "room_join_result";
                case PresetEventEmitTypes.DisconnectMember:
                    return "disconnect_member";
                case PresetEventEmitTypes.ReflectorResponseOnChange_:
                    return "reflector_response:on_change:";
                case PresetEventEmitTypes.ReflectorResponseSetSharedStorage:
                    return "reflector_response:set_shared_storage";
            }
            return type.ToString();
        }
    }
}
