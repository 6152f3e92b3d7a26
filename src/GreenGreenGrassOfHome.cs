/*
 * Green Green Grass Of Home only attaches a GreenGreenGrassOfHomeEffect component to the player
 * when added, and destroys it when removed. The card itself changes no stat. Its stat lines are
 * display text, one marked as a downside and one as a benefit.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    // =========================================================
    // GREEN GREEN GRASS OF HOME — CARD
    // =========================================================

    public class GreenGreenGrassOfHome : CustomCard
    {
        public override void SetupCard(
            CardInfo cardInfo,
            Gun gun,
            ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers,
            Block block)
        {
            // OnAddCard adds one effect component, so the card is kept to a single copy.
            cardInfo.allowMultiple = false;
            // GetTheme below returns the same colour.
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.PoisonGreen;
        }

        public override void OnAddCard(
            Player player, Gun gun, GunAmmo gunAmmo,
            CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The component is added to the player's own object, so it is destroyed along with
            // that object.
            player.gameObject.AddComponent<GreenGreenGrassOfHomeEffect>();
        }

        public override void OnRemoveCard(
            Player player, Gun gun, GunAmmo gunAmmo,
            CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The lookup is by type and returns the first such component on the object.
            var effect = player.gameObject.GetComponent<GreenGreenGrassOfHomeEffect>();
            // Unity's bool conversion is false for a missing or destroyed component.
            if (effect) Destroy(effect);
        }

        protected override string GetTitle() => "Green Green Grass Of Home";
        /// <summary>
        /// This description is shown text only; nothing here applies it.
        /// </summary>
        protected override string GetDescription() => "The closer you are to an enemy, the lower your health drops. Won't kill you.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        /// <summary>
        /// The notAssigned simple amount gives these lines no built-in value.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat
            {
                // positive = false marks the line as a drawback.
                positive = false,
                stat = "Near Enemies",
                amount = "Health Drains",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = true,
                stat = "Far From Enemies",
                amount = "Health Restores",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme()
            => CardThemeColor.CardThemeColorType.PoisonGreen;
    }
}
