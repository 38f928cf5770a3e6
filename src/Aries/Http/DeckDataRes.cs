namespace Aries.Http
{
    /// <summary>
    /// The deck list answer.
    /// </summary>
    public class DeckDataRes : AppResBase
    {
        public string deckName;

        public int userId;
    }
}
