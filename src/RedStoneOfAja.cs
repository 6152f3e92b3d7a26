/*
 * Red Stone of Aja is a card with no stat changes of its own. Adding it puts an empty
 * RedStoneOfAjaEffect marker on the player's object, and removing it looks that marker up by type
 * and destroys it. Single-copy setup means a player carries at most one marker. The marker's only
 * use is to be found by the pick-start hook.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    /// <summary>
    /// Single-copy card. Its RedStoneOfAjaEffect is what the pick-start hook looks for beside the
    /// StoneMaskEffect to grant the Ultimate Life Form.
    /// </summary>
    public class RedStoneOfAja : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A second copy would add a second marker, so the card is kept to one.
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.DestructiveRed;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            player.gameObject.AddComponent<RedStoneOfAjaEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            RedStoneOfAjaEffect effect = player.gameObject.GetComponent<RedStoneOfAjaEffect>();
            // Unity's Destroy takes effect at the end of the current frame, so the marker is still
            // found until then.
            if (effect) Destroy(effect);
        }

        protected override string GetTitle() => "Red Stone of Aja";
        protected override string GetDescription() => "A flawless red stone. Wear it with the Stone Mask to become the Ultimate Life Form.";
        /// <summary>
        /// With null art the card carries no artwork.
        /// </summary>
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        /// <summary>
        /// These stat lines are display text only; no number here changes the player.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Combines With", amount = "Stone Mask" },
            new CardInfoStat { positive = true, stat = "Becomes", amount = "Ultimate Life Form" }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    /// <summary>
    /// Marks its holder for the pick-start hook; it does nothing of its own.
    /// </summary>
    public class RedStoneOfAjaEffect : MonoBehaviour
    {
    }
}
