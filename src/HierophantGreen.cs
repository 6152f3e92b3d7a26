/*
 * Card that attaches HierophantGreenEffect to its holder, which pairs up the points where shots
 * end and links each pair with an EmeraldString.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;

namespace JojoCards
{
    public class HierophantGreen : CustomCard
    {
        /// <summary>
        /// Only one copy can be held, so this card adds at most one effect component per player.
        /// </summary>
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { cardInfo.allowMultiple = false; cardInfo.colorTheme = CardThemeColor.CardThemeColorType.PoisonGreen; }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            player.gameObject.AddComponent<HierophantGreenEffect>();
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Destroying the effect also removes its pending marker and every string it created.
            HierophantGreenEffect effect = player.gameObject.GetComponent<HierophantGreenEffect>();
            if (effect) Destroy(effect);
        }
        protected override string GetTitle() => "Hierophant Green";
        protected override string GetDescription() => "Shoot walls to create emerald strings between them. Enemies that touch the string get stuck for 3 seconds!";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// The Max Strings value matches MAX_STRINGS in HierophantGreenEffect.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[] {
            new CardInfoStat { positive = true, stat = "Emerald String", amount = "Wall to Wall", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = true, stat = "Trap", amount = "3s Stuck", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = true, stat = "Max Strings", amount = "3", simepleAmount = CardInfoStat.SimpleAmount.none }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }
}
