/*
 * Drains its owner's health toward a ceiling that drops as the nearest living opponent gets
 * closer, heals back toward it as they move away, and shows the pressure through a pulsing aura.
 * Start caches the Player on the same object and builds the aura as a child of it. Update then
 * recomputes the ceiling each frame from all players' positions, moves health at most a fixed rate
 * per second toward it, and recolours the aura from the same ceiling. OnDestroy removes the aura,
 * so destroying the component ends both the health pull and the visual.
 */
using UnityEngine;

namespace JojoCards
{
    public class GreenGreenGrassOfHomeEffect : MonoBehaviour
    {
        private Player player;
        private GameObject auraVisual;
        private SpriteRenderer auraSr;
        /// <summary>
        /// Distance in world units at or beyond which the ceiling is full health.
        /// </summary>
        private float maxRange = 20f;
        /// <summary>
        /// Lowest fraction of MaxHealth the drain can reach; used as the Lerp floor and again as a
        /// hard clamp when damage is applied.
        /// </summary>
        private float minHealthPercent = 0.05f;
        /// <summary>
        /// Drain and heal rates are health points per second, scaled by Time.deltaTime; at 60 fps
        /// the drain is about 1.33 health per frame.
        /// </summary>
        private float drainSpeed = 80f;
        private float healSpeed = 40f;
        /// <summary>
        /// Fraction of MaxHealth that health is pushed toward; rewritten every Update and also read
        /// by the aura colouring.
        /// </summary>
        private float targetHealthPercent = 1f;

        private void Start()
        {
            player = GetComponent<Player>();
            CreateAura();
        }

        private void CreateAura()
        {
            auraVisual = new GameObject("GGGOHAura");
            auraVisual.transform.SetParent(player.transform);
            auraVisual.transform.localPosition = Vector3.zero;
            auraVisual.transform.localScale = Vector3.one * 1.5f;
            
            auraSr = auraVisual.AddComponent<SpriteRenderer>();
            auraSr.sprite = CreateCircleSprite();
            auraSr.color = new Color(0.1f, 0.7f, 0.1f, 0.05f);
            // Sorting order -2 draws the faint aura behind renderers with higher order in the same
            // sorting layer.
            auraSr.sortingOrder = -2;
        }

        private void Update()
        {
            // While the owner is dead or the player is not yet cached, nothing is drained, healed
            // or animated.
            if (player == null || player.data.dead) return;

            // Stays at float.MaxValue when no other living player exists, and the range check
            // below turns that into full health.
            float nearestDistance = float.MaxValue;

            foreach (Player otherPlayer in PlayerManager.instance.players)
            {
                if (otherPlayer == player || otherPlayer.data.dead) continue;

                float distance = Vector2.Distance(player.transform.position, otherPlayer.transform.position);

                if (distance < nearestDistance)
                    nearestDistance = distance;
            }

            if (nearestDistance >= maxRange) targetHealthPercent = 1f;
            else
            {
                // Example: with the nearest enemy 10 units away, t = 0.5 and the ceiling is 0.05 +
                // 0.95 × 0.5 = 0.525, i.e. 52.5 health out of 100.
                float t = Mathf.Clamp01(nearestDistance / maxRange);
                targetHealthPercent = Mathf.Lerp(minHealthPercent, 1f, t);
            }

            float targetHealth = player.data.MaxHealth * targetHealthPercent;
            float currentHealth = player.data.health;

            if (currentHealth > targetHealth)
            {
                float drainAmount = drainSpeed * Time.deltaTime;
                // The step never overshoots the ceiling, and the second Max keeps the result at or
                // above 5% of MaxHealth.
                float newHealth = Mathf.Max(currentHealth - drainAmount, targetHealth);
                float minHealth = player.data.MaxHealth * minHealthPercent;
                newHealth = Mathf.Max(newHealth, minHealth);
                // Damage is applied only when the clamps leave a positive amount, so health
                // already at the floor takes nothing.
                if (currentHealth > newHealth)
                {
                    float damageToTake = currentHealth - newHealth;
                    // Health loss goes through CallTakeDamage with an upward vector whose length
                    // is the amount, not a direct write to health.
                    player.data.healthHandler.CallTakeDamage(damageToTake * Vector2.up, player.transform.position);
                }
            }
            else if (currentHealth < targetHealth && currentHealth > 0)
            {
                float healAmount = Mathf.Min(healSpeed * Time.deltaTime, targetHealth - currentHealth);
                player.data.healthHandler.Heal(healAmount);
            }
            if (auraSr != null)
            {
                // intensity is 0 at range and 0.95 with an enemy on top of the owner. At 0.95
                // that gives pulse frequency 5.8, alpha 0.1925, red 0.76 and green 0.225.
                float intensity = 1f - targetHealthPercent;
                float pulseFrequency = 2f + (intensity * 4f);
                // Scale swings between 1.2 and 1.8, and the swing gets faster as the ceiling
                // drops.
                float pulse = 1.5f + Mathf.Sin(Time.time * pulseFrequency) * 0.3f;
                auraVisual.transform.localScale = Vector3.one * pulse;
                
                float alpha = 0.05f + (intensity * 0.15f);
                float r = intensity * 0.8f;
                float g = 0.7f - (intensity * 0.5f);
                auraSr.color = new Color(r, g, 0.1f, alpha);
            }
        }

        private void OnDestroy()
        {
            if (auraVisual != null)
            {
                // The aura is passed to CardArtManager.DestroySprites before its GameObject is
                // destroyed.
                CardArtManager.DestroySprites(auraVisual);
                Destroy(auraVisual);
            }
        }

        private Sprite CreateCircleSprite()
        {
            // Builds a 32-pixel soft disc with alpha falling linearly from 1 at the centre to 0 at
            // the radius and transparent corners; at 100 pixels per unit it is 0.32 units wide
            // before scaling.
            int size = 32;
            Texture2D texture = new Texture2D(size, size);
            float center = size / 2f;
            float radius = size / 2f;

            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float distance = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                if (distance <= radius)
                {
                    float alpha = 1f - (distance / radius);
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
                else
                    texture.SetPixel(x, y, Color.clear);
            }

            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
