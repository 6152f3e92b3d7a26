/*
 * Sky High drains enemies around its holder. Adding the card attaches SkyHighEffect. Its Start
 * builds three Rod objects as children of the player. Each Update moves the Rods along their orbit
 * and runs a damage timer that hits every other living player in range. Removing the card destroys
 * the effect, and OnDestroy then removes the Rods. Nothing moves or hurts while the holder is
 * dead.
 */
using System.Collections.Generic;
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    /// <summary>
    /// Single-copy aura card: Rods circle the holder and drain living enemies nearby.
    /// </summary>
    public class SkyHigh : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.ColdBlue;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            player.gameObject.AddComponent<SkyHighEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var effect = player.gameObject.GetComponent<SkyHighEffect>();
            // Destroying the effect removes its Rods in its OnDestroy.
            if (effect) Destroy(effect);
        }

        protected override string GetTitle() => "Sky High";
        protected override string GetDescription() => "Rods circle you and steal the heat of enemies nearby.";
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Rods", amount = "Steal Heat", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Range", amount = "5", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Damage", amount = "8 per second", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    /// <summary>
    /// While its player lives, every 0.5 s each living enemy within 5 units takes 4 damage. Three
    /// Rods, children of the player, circle it and are destroyed with the effect.
    /// </summary>
    public class SkyHighEffect : MonoBehaviour
    {
        private Player player;
        /// <summary>
        /// The distance test is inclusive, so an enemy exactly 5 units away is hit.
        /// </summary>
        private float range = 5f;
        private float tickInterval = 0.5f;
        /// <summary>
        /// 4 damage every 0.5 s gives the 8 per second listed on the card.
        /// </summary>
        private float damagePerTick = 4f;
        /// <summary>
        /// Holds leftover time between ticks, so the beat does not drift with frame length.
        /// </summary>
        private float tickTimer;
        /// <summary>
        /// Total time alive with the effect; it drives the orbit angle and stops while the holder
        /// is dead.
        /// </summary>
        private float timer;
        /// <summary>
        /// The radius is in the player's local space, so the player's scale stretches the orbit.
        /// </summary>
        private float orbitRadius = 1.2f;
        /// <summary>
        /// The effect owns these Rods and is the only place that destroys them.
        /// </summary>
        private List<GameObject> rods = new List<GameObject>();

        private void Start()
        {
            player = GetComponent<Player>();
            // The Rod count also sets their spacing, since the Update angle divides the full
            // circle by rods.Count.
            for (int i = 0; i < 3; i++)
            {
                GameObject rod = new GameObject("Rod" + i);
                // As children, the Rods follow the player with no code of their own.
                rod.transform.SetParent(player.transform);
                rod.transform.localPosition = Vector3.zero;
                // A 0.6 by 0.15 scale stretches the round sprite into a bar.
                rod.transform.localScale = new Vector3(0.6f, 0.15f, 1f);
                SpriteRenderer sr = rod.AddComponent<SpriteRenderer>();
                sr.sprite = CreateCircleSprite();
                sr.color = new Color(0.9f, 0.45f, 0.2f, 0.8f);
                // Sorting order 150 draws the Rods over sprites with a lower order.
                sr.sortingOrder = 150;
                rods.Add(rod);
            }
        }

        private void Update()
        {
            // Returning early also stops tickTimer, so death does not bank damage ticks.
            if (player == null || player.data.dead) return;

            timer += Time.deltaTime;
            for (int i = 0; i < rods.Count; i++)
            {
                // The Rods sit 120 degrees apart and circle at 3 radians per second.
                float angle = timer * 3f + i * Mathf.PI * 2f / rods.Count;
                // Rod 1 at timer 0 has angle 2π/3 ≈ 2.094, so it sits at (-0.6, 1.04) with a
                // radius of 1.2.
                rods[i].transform.localPosition = new Vector3(Mathf.Cos(angle) * orbitRadius, Mathf.Sin(angle) * orbitRadius, 0f);
            }

            tickTimer += Time.deltaTime;
            // At most one tick fires per frame: after a 1.2 s frame, one tick fires and 0.7 s
            // carries into the next frame.
            if (tickTimer >= tickInterval)
            {
                // Subtracting keeps the ticks on a 0.5 s beat, 8 damage a second.
                tickTimer -= tickInterval;
                // The holder and dead players are skipped, so only living enemies are hit.
                foreach (Player p in PlayerManager.instance.players)
                {
                    if (p == player || p.data.dead) continue;
                    if (Vector2.Distance(p.transform.position, player.transform.position) <= range)
                    {
                        // The damage vector points up with length 4, and the holder is passed as
                        // the player dealing it.
                        p.data.healthHandler.CallTakeDamage(damagePerTick * Vector2.up, p.transform.position, null, player, true);
                    }
                }
            }
        }

        private void OnDestroy()
        {
            foreach (GameObject rod in rods)
            {
                // The null check skips Rods that were already destroyed, for example together with
                // the player.
                if (rod != null) { CardArtManager.DestroySprites(rod); Destroy(rod); }
            }
            // Clearing the list leaves no references to destroyed Rods.
            rods.Clear();
        }

        /// <summary>
        /// Each call builds a new 16 by 16 texture.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
            int size = 16;
            Texture2D tex = new Texture2D(size, size);
            float center = size / 2f;
            float radius = size / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    // A pixel is white when it lies within 8 of (8, 8), so corner (0, 0), about
                    // 11.3 away, stays clear.
                    tex.SetPixel(x, y, dist <= radius ? Color.white : Color.clear);
                }
            tex.Apply();
            // At 100 pixels per unit, the sprite is 0.16 units wide before the Rod scale, with its
            // pivot at the centre.
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
