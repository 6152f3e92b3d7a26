/*
 * Defines a rare card that can't be stacked and uses the purple theme. Adding it changes nothing,
 * since OnAddCard is empty. Removing it destroys any UltimateLifeFormEffect on the player, and
 * that component's OnDestroy takes back its health and damage.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    public class UltimateLifeForm : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // allowMultiple is off, so the card can't be stacked. colorTheme matches the value
            // GetTheme returns.
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.EvilPurple;
        }

        /// <summary>
        /// Empty, so this card adds no stats and no UltimateLifeFormEffect component by itself.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        /// <summary>
        /// Destroying the effect removes its aura and takes back its health and damage through
        /// OnDestroy. The bool check tolerates a player without the component.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var effect = player.gameObject.GetComponent<UltimateLifeFormEffect>();
            if (effect) Object.Destroy(effect);
        }

        protected override string GetTitle() => "Ultimate Life Form";
        protected override string GetDescription() => "You have transcended! Immune to Hamon. Unstoppable power.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        /// <summary>
        /// These entries are only text shown on the card. The +1000 matches the MaxHealth the
        /// effect adds, and +80% matches its 1.8 damage factor.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Health", amount = "+1000" },
            new CardInfoStat { positive = true, stat = "Damage", amount = "+80%" },
            new CardInfoStat { positive = true, stat = "Hamon", amount = "Immune" },
            new CardInfoStat { positive = true, stat = "Requires", amount = "Stone Mask + Aja" }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }
}
