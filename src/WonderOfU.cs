/*
 * Defines a rare card that can't be stacked. It attaches a WonderOfUEffect component to the player
 * when added and destroys that component when removed. This class changes no stats itself.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    public class WonderOfU : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // allowMultiple is off, so the card can't be stacked and the player normally holds one
            // component.
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.DestructiveRed;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The component lives on the player's GameObject until OnRemoveCard destroys it.
            player.gameObject.AddComponent<WonderOfUEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var effect = player.gameObject.GetComponent<WonderOfUEffect>();
            // The bool check lets a player without the component pass.
            if (effect) Object.Destroy(effect);
        }

        protected override string GetTitle() => "Wonder of U";
        protected override string GetDescription() => "Immune to all bullet damage. Bullets that hit you reflect their damage back to the shooter.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        /// <summary>
        /// Text shown on the card only; these entries set no values.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Bullet Damage", amount = "Immune" },
            new CardInfoStat { positive = true, stat = "Bullet Contact", amount = "Reflects Damage" },
            new CardInfoStat { positive = false, stat = "Other Damage", amount = "Still Hurts" }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
