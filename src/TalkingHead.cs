/*
 * Defines a single-copy card that adds 8 to the block's cdAdd and attaches TalkingHeadEffect to
 * the player; removing the card reverses both steps.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    public class TalkingHead : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.MagicPink;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Added to any cdAdd already on this block; OnRemoveCard takes it off again.
            block.cdAdd += 8f;
            // allowMultiple is false, so one TalkingHeadEffect is expected per player.
            // OnRemoveCard finds it with GetComponent and destroys it.
            player.gameObject.AddComponent<TalkingHeadEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            block.cdAdd -= 8f;
            var effect = player.gameObject.GetComponent<TalkingHeadEffect>();
            if (effect) Object.Destroy(effect);
        }

        protected override string GetTitle() => "Talking Head";
        protected override string GetDescription() => "Block to reverse all enemies' controls for 5 seconds.";
        /// <summary>
        /// Returns null, so this card supplies no custom art object.
        /// </summary>
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// These stat rows are display text only, and simepleAmount is left unset.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "On Block", amount = "Reverse Controls" },
            new CardInfoStat { positive = true, stat = "Duration", amount = "5 Seconds" }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }
}
