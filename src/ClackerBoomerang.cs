/*
 * Clacker Boomerang turns blocks into thrown clackers. Adding the card attaches
 * ClackerBoomerangEffect, whose Start caches the player's Block and subscribes to BlockAction.
 * Each block then creates a root "Clacker" object at the player, with a ClackerProjectile holding
 * its owner and a unit direction. Removing the card destroys the effect, and the effect's
 * OnDestroy drops the subscription.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    /// <summary>
    /// Single-copy card: each block throws a ClackerProjectile along the aim, which comes back to
    /// its thrower.
    /// </summary>
    public class ClackerBoomerang : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Each effect subscribes on its own, so two copies would throw two clackers per block.
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.DestructiveRed;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            player.gameObject.AddComponent<ClackerBoomerangEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ClackerBoomerangEffect effect = player.gameObject.GetComponent<ClackerBoomerangEffect>();
            // Destroying the effect unsubscribes it from BlockAction in its OnDestroy.
            if (effect) Destroy(effect);
        }

        protected override string GetTitle() => "Clacker Boomerang";
        protected override string GetDescription() => "Block to throw Hamon clackers. They strike for 40, 100 against vampires, and come back to you.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[] {
            new CardInfoStat { positive = true, stat = "Block", amount = "Throws Clackers", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = true, stat = "Clacker Damage", amount = "40", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = true, stat = "vs Stone Mask", amount = "100 DMG", simepleAmount = CardInfoStat.SimpleAmount.none },
            new CardInfoStat { positive = true, stat = "Clackers", amount = "Come Back", simepleAmount = CardInfoStat.SimpleAmount.none }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    /// <summary>
    /// Throws one ClackerProjectile from the player on each block.
    /// </summary>
    public class ClackerBoomerangEffect : MonoBehaviour
    {
        /// <summary>
        /// Cached in Start so that OnDestroy unsubscribes from the same Block it joined.
        /// </summary>
        private Player player;
        private Block block;

        private void Start()
        {
            player = GetComponent<Player>();
            block = player.data.block;
            block.BlockAction += OnBlock;
        }

        /// <summary>
        /// triggerType is ignored: every kind of block trigger throws a clacker.
        /// </summary>
        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            Vector2 aimDir;
            GeneralInput input = player.data.input;
            // The cast to Vector2 drops z before the zero test, so only a zero x and y count as no
            // aim.
            if (input != null && (Vector2)input.aimDirection != Vector2.zero)
            {
                // Normalising gives a unit direction: an aim of (3, 4) becomes (0.6, 0.8).
                aimDir = ((Vector2)input.aimDirection).normalized;
            }
            else
            {
                // With no aim input, facing comes from the sign of localScale.x.
                aimDir = player.transform.localScale.x > 0 ? Vector2.right : Vector2.left;
            }

            // The clacker is a root object rather than a child of the player, so it is not carried
            // along by the player's transform.
            GameObject clackerObj = new GameObject("Clacker");
            clackerObj.transform.position = player.transform.position;
            ClackerProjectile clacker = clackerObj.AddComponent<ClackerProjectile>();
            // Owner and direction are set right after AddComponent, in the same call, before the
            // projectile's first frame.
            clacker.owner = player;
            clacker.direction = aimDir;
        }

        private void OnDestroy()
        {
            // block is null if Start never ran, for example when the effect is destroyed in the
            // frame it was added.
            if (block != null) block.BlockAction -= OnBlock;
        }
    }
}
