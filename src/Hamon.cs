/*
 * Card that raises its holder's maximum health by half and attaches HamonEffect, which tags each
 * shot with a flat damage bonus against Stone Mask holders.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace JojoCards
{
    public class Hamon : CustomCard
    {
        /// <summary>
        /// Only one copy can be held.
        /// </summary>
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { cardInfo.allowMultiple = false; cardInfo.colorTheme = CardThemeColor.CardThemeColorType.DestructiveRed; }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Multiplying first and then setting health to the new maximum leaves the player full,
            // e.g. 100 becomes 150/150.
            data.MaxHealth *= 1.5f; data.health = data.MaxHealth;
            player.gameObject.AddComponent<HamonEffect>();
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Removal destroys only the HamonEffect component.
            HamonEffect effect = player.gameObject.GetComponent<HamonEffect>();
            if (effect) Destroy(effect);
        }
        protected override string GetTitle() => "Hamon";
        protected override string GetDescription() => "Channel the sun's energy! Deals double damage to Stone Mask vampires.";
        protected override GameObject GetCardArt() => CardArtManager.HamonArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Display text only; the bonus actually applied is the flat amount passed from HamonEffect
        /// to HamonBullet.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[] {
            new CardInfoStat { positive = true, stat = "Health", amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = true, stat = "vs Stone Mask", amount = "2x DMG", simepleAmount = CardInfoStat.SimpleAmount.none }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
