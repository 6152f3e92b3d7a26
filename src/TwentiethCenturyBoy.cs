/*
 * 20th Century Boy hardens its holder after a block. Adding the card raises the block's cdAdd by 5
 * and attaches TwentiethCenturyBoyEffect, which subscribes to BlockAction in Start. A block saves
 * health, movementSpeed and attackSpeed, sets movement to zero and attackSpeed to float.MaxValue,
 * and adds a grey aura. Each Update then heals back any loss until 3 s pass. Stop restores the
 * saved values and removes the aura, and OnDestroy also calls Stop if the holder is still hard.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    /// <summary>
    /// Single-copy block card: a block hardens the holder for 3 seconds.
    /// </summary>
    public class TwentiethCenturyBoy : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.DefensiveBlue;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Matches the "+5s" Block Cooldown line in GetStats.
            block.cdAdd += 5f;
            player.gameObject.AddComponent<TwentiethCenturyBoyEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This subtracts the same 5 that OnAddCard added, so an add and a remove leave cdAdd
            // where it was, for example 0 to 5 and back to 0.
            block.cdAdd -= 5f;
            var effect = player.gameObject.GetComponent<TwentiethCenturyBoyEffect>();
            // Destroying the effect ends a hardening in progress in its OnDestroy.
            if (effect) Object.Destroy(effect);
        }

        protected override string GetTitle() => "20th Century Boy";
        protected override string GetDescription() => "Block to harden for 3 seconds: damage you take is undone, but you can't move or shoot.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "On Block", amount = "Harden 3s" },
            new CardInfoStat { positive = true, stat = "Damage Taken", amount = "Undone" },
            new CardInfoStat { positive = false, stat = "While Hard", amount = "Can't Move or Shoot" },
            new CardInfoStat { positive = false, stat = "Block Cooldown", amount = "+5s" }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    /// <summary>
    /// While hard, health lost since the block is healed back every frame, and movement and
    /// shooting are off. The end, or destroying the effect, restores what was saved.
    /// </summary>
    public class TwentiethCenturyBoyEffect : MonoBehaviour
    {
        private Player player;
        private Block block;
        /// <summary>
        /// Measured in seconds against timer, which counts only while hard.
        /// </summary>
        private float duration = 3f;
        private bool isActive;
        private float timer;
        /// <summary>
        /// Health at the moment of the block. It is only a floor: healing above it is left alone.
        /// </summary>
        private float keptHealth;
        private float savedMoveSpeed;
        /// <summary>
        /// Stop writes these back, so any change made to movementSpeed or attackSpeed while hard is
        /// overwritten.
        /// </summary>
        private float savedAttackSpeed;
        /// <summary>
        /// A child of the player; it is non-null only while hard.
        /// </summary>
        private GameObject auraVisual;

        void Start()
        {
            player = GetComponent<Player>();
            block = player.data.block;
            block.BlockAction += OnBlock;
        }

        void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // A block while hard changes nothing, and the 3 seconds are not restarted.
            if (isActive) return;

            isActive = true;
            timer = 0f;
            // The values are saved before they are changed, so Stop can put the originals back.
            keptHealth = player.data.health;
            savedMoveSpeed = player.data.stats.movementSpeed;
            savedAttackSpeed = player.data.weaponHandler.gun.attackSpeed;
            player.data.stats.movementSpeed = 0f;
            // float.MaxValue is the value the host reports as "never".
            player.data.weaponHandler.gun.attackSpeed = float.MaxValue;

            CreateAura();
        }

        void Update()
        {
            if (!isActive) return;

            timer += Time.deltaTime;
            // Only the loss is healed: kept 100 and health 70 asks for Heal(30), and health above
            // 100 is not lowered.
            if (player.data.health < keptHealth)
            {
                player.data.healthHandler.Heal(keptHealth - player.data.health);
            }

            // The time check comes after the heal, so damage taken in the last frame is still
            // undone; with timer 2.98 and a 0.05 s frame, 3.03 ends the hardening.
            if (timer >= duration)
            {
                Stop();
            }
        }

        void Stop()
        {
            // The flag is cleared first, so the next block can harden again.
            isActive = false;
            player.data.stats.movementSpeed = savedMoveSpeed;
            player.data.weaponHandler.gun.attackSpeed = savedAttackSpeed;
            // Without the null check, a second Stop would pass a destroyed aura to DestroySprites.
            if (auraVisual != null)
            {
                CardArtManager.DestroySprites(auraVisual);
                Destroy(auraVisual);
                auraVisual = null;
            }
        }

        void CreateAura()
        {
            auraVisual = new GameObject("HardenAura");
            auraVisual.transform.SetParent(player.transform);
            auraVisual.transform.localPosition = Vector3.zero;
            // A 1.6 scale makes the aura larger than the player it surrounds.
            auraVisual.transform.localScale = Vector3.one * 1.6f;

            SpriteRenderer sr = auraVisual.AddComponent<SpriteRenderer>();
            sr.sprite = CreateCircleSprite();
            sr.color = new Color(0.6f, 0.65f, 0.7f, 0.35f);
            // Sorting order -1 draws the aura behind sprites with order 0 or above.
            sr.sortingOrder = -1;
        }

        void OnDestroy()
        {
            if (block != null) block.BlockAction -= OnBlock;
            // When destroyed while hard, the saved movement and attack speed are restored and the
            // aura is removed.
            if (isActive) Stop();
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
                    // Alpha falls linearly from 1 at the centre to 0 at the rim: a pixel 8 from
                    // (16, 16) gets alpha 0.5.
                    tex.SetPixel(x, y, dist <= radius ? new Color(1f, 1f, 1f, 1f - dist / radius) : Color.clear);
                }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
