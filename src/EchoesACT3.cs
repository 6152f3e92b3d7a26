/*
 * Defines a CustomCard that adds an EchoesACT3Effect component to the player when the card is
 * added and destroys it when the card is removed.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
	public class EchoesACT3 : CustomCard
	{
		public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
		{
			// Limits the card to one copy, so OnAddCard adds at most one effect component per
			// player.
			cardInfo.allowMultiple = false;
			cardInfo.colorTheme = CardThemeColor.CardThemeColorType.PoisonGreen;
		}

		public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
		{
			player.gameObject.AddComponent<EchoesACT3Effect>();
		}

		public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
		{
			// Destroys only the first EchoesACT3Effect found on the player.
			var effect = player.gameObject.GetComponent<EchoesACT3Effect>();
			if (effect)
			{
				Object.Destroy(effect);
			}
		}

		protected override string GetTitle()
		{
			return "Echoes ACT3";
		}

		protected override string GetDescription()
		{
			return "THREE FREEZE! Enemies in your aura are slowed and pushed to the ground.";
		}

		protected override GameObject GetCardArt()
		{
			// No card art is provided.
			return null;
		}

		protected override CardInfo.Rarity GetRarity()
		{
			return CardInfo.Rarity.Uncommon;
		}

		protected override CardInfoStat[] GetStats()
		{
			return new CardInfoStat[]
			{
				new CardInfoStat
				{
					// These entries are display text only; nothing in this card applies them as
					// stats.
					positive = true,
					stat = "Gravity Aura",
					amount = "Radius",
					simepleAmount = CardInfoStat.SimpleAmount.notAssigned
				},
				new CardInfoStat
				{
					positive = true,
					stat = "Enemy Speed",
					amount = "-50%",
					simepleAmount = CardInfoStat.SimpleAmount.notAssigned
				},
				new CardInfoStat
				{
					positive = true,
					stat = "Pushdown",
					amount = "Heavy",
					simepleAmount = CardInfoStat.SimpleAmount.notAssigned
				}
			};
		}

		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.PoisonGreen;
		}
	}
}
