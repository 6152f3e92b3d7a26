/*
 * Defines a rare, single-copy card that costs 20% gun damage and 0.25 s of block cooldown. In
 * return it adds a KillerQueenEffect component to the player, which handles marking with bullets
 * and detonating on block. The stat rows shown on the card are fixed strings and are not read from
 * the effect's values.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    public class KillerQueen : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Marks the card as not stackable.
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.MagicPink;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Multiplicative: a gun at 50 damage drops to 40.
            gun.damage *= 0.8f;
            block.cdAdd += 0.25f;

            // The effect hooks the gun and block in its own Start, so the player's weapon handler
            // and block must exist by then.
            player.gameObject.AddComponent<KillerQueenEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Reverses the additive cooldown change from OnAddCard, then removes the effect; the
            // effect's OnDestroy unhooks its events and clears any mark.
            block.cdAdd -= 0.25f;
            KillerQueenEffect effect = player.gameObject.GetComponent<KillerQueenEffect>();
            if (effect)
            {
                Object.Destroy(effect);
            }
        }

        protected override string GetTitle()
        {
            return "Killer Queen";
        }

        protected override string GetDescription()
        {
            return "Bullets mark enemies. Block to detonate the mark for massive damage.";
        }

        protected override GameObject GetCardArt()
        {
            // No card art object is supplied.
            return null;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }

        protected override CardInfoStat[] GetStats()
        {
            // Display-only rows; "150 DMG" is the full detonation damage, which KillerQueenEffect
            // deals only at zero distance.
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Mark", amount = "On Hit", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Block", amount = "Detonates Mark", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Detonation", amount = "150 DMG", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Damage", amount = "-20%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Block Cooldown", amount = "+0.25s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.MagicPink;
        }
    }
}
