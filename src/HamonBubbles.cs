/*
 * Stackable card that turns shots into slow, large, gravity-free bubbles with more damage. It also
 * attaches HamonBubblesEffect, which recolours and enlarges each bubble and adds a flat bonus
 * against Stone Mask holders.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;

namespace JojoCards
{
    public class HamonBubbles : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { 
            // Each OnAddCard multiplies the gun stats again and adds another HamonBubblesEffect,
            // so two copies give 1.25 × 1.25 = 1.5625 damage, and each component scales the bubble
            // once more.
            cardInfo.allowMultiple = true; 
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.DefensiveBlue;
            // Ammo is set on the card's own Gun in SetupCard, not on the player's gun in
            // OnAddCard; the stat list shows it as +5 ammo.
            gun.ammo = 5; 
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            gun.damage *= 1.25f;
            gun.projectileSpeed *= 0.4f;
            // Multiplying by zero removes bullet gravity whatever earlier cards set.
            gun.gravity *= 0f;
            // The stat list shows this 0.8 multiplier as +20% attack speed.
            gun.attackSpeed *= 0.8f;
            // Additive, so each copy adds another 2.
            gun.projectileSize += 2f;
            player.gameObject.AddComponent<HamonBubblesEffect>();
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // GetComponent returns a single component, so removing one copy destroys one
            // HamonBubblesEffect.
            HamonBubblesEffect effect = player.gameObject.GetComponent<HamonBubblesEffect>();
            if (effect) Destroy(effect);
        }
        protected override string GetTitle() => "Hamon Bubbles";
        protected override string GetDescription() => "Slow but devastating Hamon-infused bubbles. Extra deadly to vampires.";
        /// <summary>
        /// This card has no art; the base class receives null.
        /// </summary>
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[] {
            new CardInfoStat { positive = true, stat = "Damage", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = true, stat = "Bullet Size", amount = "+120%", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = true, stat = "Ammo", amount = "+5", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = true, stat = "Attack Speed", amount = "+20%", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = true, stat = "Bullet Gravity", amount = "None", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = true, stat = "vs Stone Mask", amount = "2x DMG", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = false, stat = "Bullet Speed", amount = "-60%", simepleAmount = CardInfoStat.SimpleAmount.none }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }
}
