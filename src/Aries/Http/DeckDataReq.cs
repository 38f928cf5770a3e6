using System.Runtime.Serialization;

namespace Aries.Http
{
    /// <summary>
    /// The deck list request: the user whose decks are asked for.
    /// </summary>
    [DataContract]
    public class DeckDataReq : AppReqBase
    {
        [DataMember]
        public int userId;

        public DeckDataReq(int userId)
        {
            this.userId = userId;
        }
    }
}
