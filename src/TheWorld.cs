/*
 * Defines a rare card that can't be stacked. Adding it raises the holder's block cooldown and
 * attaches a TheWorldEffect component, which stops time when the player blocks. Removing it
 * subtracts the same cooldown and destroys that component.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    public class TheWorld : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // With allowMultiple off the card can't be taken twice, so each player normally gets a
            // single TheWorldEffect from OnAddCard.
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.FirepowerYellow;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Added to any cdAdd already on this block; OnRemoveCard takes it off again.
            block.cdAdd += 8f;
            // The component subscribes to the block in its own Start, so blocks count only from
            // the first frame the component has started.
            player.gameObject.AddComponent<TheWorldEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Subtracts exactly the amount OnAddCard added, leaving cdAdd from other sources in
            // place.
            block.cdAdd -= 8f;
            var effect = player.gameObject.GetComponent<TheWorldEffect>();
            // The bool check lets a player without the component pass. Destroying the component
            // runs its OnDestroy, which unsubscribes from the block and releases anything still
            // frozen.
            if (effect) Object.Destroy(effect);
        }

        protected override string GetTitle() => "The World";
        protected override string GetDescription() => "ZA WARUDO! TOKI WO TOMARE! Block to stop time for 5 seconds!";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Block", amount = "Stops Time" },
            new CardInfoStat { positive = true, stat = "Time Stop", amount = "5 Seconds" },
            new CardInfoStat { positive = false, stat = "Block Cooldown", amount = "+3s" }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
