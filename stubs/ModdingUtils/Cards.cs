// Stand-in for ModdingUtils: a small working replacement for the one call the plugin makes.
namespace ModdingUtils.Utils
{
    public class Cards
    {
        public static readonly Cards instance = new Cards();

        /// <summary>Applies the card as a pick does; the display arguments have no screen to act on.</summary>
        public void AddCardToPlayer(Player player, CardInfo card, bool reassign = false, string twoLetterCode = "", float forceDisplay = 0f, float forceDisplayDelay = 0f, bool addToCardBar = true)
        {
            card.GetComponent<ApplyCardStats>().AddTo(player);
        }
    }
}
