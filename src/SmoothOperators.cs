/*
 * Smooth Operators turns blocks into homing bullets. Adding the card attaches
 * SmoothOperatorsEffect, whose Start caches the player's Block and subscribes to BlockAction. On
 * each block the effect creates a root SmoothActivate object with a SmoothActivateVisual at the
 * player. It then builds a root bullet object with its own yellow circle sprite and a
 * SmoothReturnBullet holding owner, damage and a unit direction. Removing the card destroys the
 * effect, and its OnDestroy drops the subscription.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    /// <summary>
    /// Single-copy card: each block launches a homing SmoothReturnBullet, whose damage comes back
    /// to the holder when its target is blocking.
    /// </summary>
    public class SmoothOperators : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Each effect subscribes on its own, so two copies would launch two bullets per block.
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.FirepowerYellow;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            player.gameObject.AddComponent<SmoothOperatorsEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            SmoothOperatorsEffect effect = player.gameObject.GetComponent<SmoothOperatorsEffect>();
            // Destroying the effect unsubscribes it from BlockAction in its OnDestroy.
            if (effect) Destroy(effect);
        }

        protected override string GetTitle() => "Smooth Operators";
        protected override string GetDescription() => "Block to launch a homing bullet at the nearest enemy. If they block it, the damage comes back to you.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Block", amount = "Homing Bullet", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Damage", amount = "Your Gun's", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = false, stat = "If Blocked", amount = "Hits You", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    /// <summary>
    /// On each block, shows a SmoothActivateVisual at the player and launches one
    /// SmoothReturnBullet along the aim.
    /// </summary>
    public class SmoothOperatorsEffect : MonoBehaviour
    {
        private Player player;
        /// <summary>
        /// Cached in Start so that OnDestroy unsubscribes from the same Block it joined.
        /// </summary>
        private Block block;

        private void Start()
        {
            player = GetComponent<Player>();
            block = player.data.block;
            block.BlockAction += OnBlock;
        }

        /// <summary>
        /// triggerType is ignored: every kind of block trigger launches a bullet.
        /// </summary>
        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // The visual is a separate root object, placed where the player stood when blocking.
            GameObject activate = new GameObject("SmoothActivate");
            activate.transform.position = player.transform.position;
            activate.AddComponent<SmoothActivateVisual>();

            Vector2 aimDir;
            GeneralInput input = player.data.input;
            // The cast to Vector2 drops z, so only a zero x and y count as no aim.
            if (input != null && (Vector2)input.aimDirection != Vector2.zero)
            {
                // Normalising gives a unit direction: an aim of (3, 4) becomes (0.6, 0.8).
                aimDir = ((Vector2)input.aimDirection).normalized;
            }
            else
            {
                // With no aim, the sign of localScale.x picks right or left, as in
                // ClackerBoomerangEffect.
                aimDir = player.transform.localScale.x > 0 ? Vector2.right : Vector2.left;
            }

            // SmoothReturnBullet draws nothing of its own, so its object gets the sprite here.
            GameObject bulletObj = new GameObject("SmoothReturnBullet");
            bulletObj.transform.position = player.transform.position;
            SpriteRenderer sr = bulletObj.AddComponent<SpriteRenderer>();
            // Every block builds a new 32 by 32 texture for its bullet.
            sr.sprite = CreateCircleSprite();
            sr.color = new Color(1f, 0.85f, 0f, 1f);
            // Sorting order 150 draws the bullet over sprites with a lower order.
            sr.sortingOrder = 150;

            // Owner, damage and direction are set in this same call, before the bullet's first
            // frame.
            SmoothReturnBullet bullet = bulletObj.AddComponent<SmoothReturnBullet>();
            // The owner is the player the damage comes back to when the target blocks.
            bullet.owner = player;
            // Gun damage is scaled by 55, as WonderOfUEffect does, so a damage of 1 deals 55.
            bullet.damage = player.data.weaponHandler.gun.damage * 55f;
            bullet.direction = aimDir;
        }

        private void OnDestroy()
        {
            // block is null if Start never ran, for example when the effect is destroyed in the
            // frame it was added.
            if (block != null) block.BlockAction -= OnBlock;
        }

        private Sprite CreateCircleSprite()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size);
            float center = size / 2f;
            float radius = size / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    tex.SetPixel(x, y, dist <= radius ? Color.white : Color.clear);
                }
            tex.Apply();
            // At 100 pixels per unit, the sprite is 0.32 units wide, with its pivot at the centre.
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
