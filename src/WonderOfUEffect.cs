/*
 * Puts a reflecting field around a player: each frame it scans every ProjectileHit in the scene
 * and destroys any bullet not fired by this player that comes within range. If the bullet's owner
 * is alive, damage and a knockback impulse are sent back to that owner. Update first shows or
 * hides the pulsing aura built in Start, then runs the scan. For each hit it spawns a ring burst
 * at the bullet and a spark burst at the owner, and the two helper classes below animate and
 * remove those bursts. All sprites are drawn into small textures at runtime.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JojoCards
{
    public class WonderOfUEffect : MonoBehaviour
    {
        private Player player;
        /// <summary>
        /// Compared with the plain 2D distance between bullet and player centres; the check is
        /// strict, so a bullet at exactly 1.8 units is not taken.
        /// </summary>
        private float interceptRadius = 1.8f;
        /// <summary>
        /// Instance IDs of bullets already handled; an ID found here is skipped. Update clears the
        /// whole set once it holds more than 100 entries.
        /// </summary>
        private HashSet<int> interceptedBullets = new HashSet<int>();
        private GameObject auraVisual;
        private SpriteRenderer auraSr;

        void Start()
        {
            // CreateAura uses player right away, so a Player must sit on the same GameObject
            // before Start runs.
            player = GetComponent<Player>();
            CreateAura();
        }

        /// <summary>
        /// The aura is parented to the player, so it follows them with no per-frame positioning;
        /// the scale and colour set here are overwritten every frame by Update.
        /// </summary>
        private void CreateAura()
        {
            auraVisual = new GameObject("WonderAura");
            auraVisual.transform.SetParent(player.transform);
            auraVisual.transform.localPosition = Vector3.zero;
            auraVisual.transform.localScale = Vector3.one * 1.5f;

            auraSr = auraVisual.AddComponent<SpriteRenderer>();
            auraSr.sprite = CreateCircleSprite();
            auraSr.color = new Color(0.8f, 0.1f, 0.1f, 0.05f); // Transparent dark red
            auraSr.sortingOrder = -2; // Below player
        }

        void Update()
        {
            // While the player is missing or dead, the aura is hidden and no bullets are taken;
            // the aura is switched back on the first frame the player is alive again.
            if (player == null || player.data.dead)
            {
                if (auraVisual != null) auraVisual.SetActive(false);
                return;
            }
            else
            {
                if (auraVisual != null && !auraVisual.activeSelf) auraVisual.SetActive(true);
            }

            // Pulse
            float pulse = 1.5f + (Mathf.Sin(Time.time * 2f) * 0.2f);
            // The scale swings between 1.3 and 1.7 (1.5 ± 0.2 on a sine of 2·time), so the aura
            // breathes around its built size.
            auraVisual.transform.localScale = Vector3.one * pulse;

            // Pulse alpha
            float alpha = 0.05f + (Mathf.Sin(Time.time * 3f) * 0.02f);
            // The alpha varies between 0.03 and 0.07, faster than the scale (3·time), keeping the
            // aura faint.
            auraSr.color = new Color(0.8f, 0.1f, 0.1f, alpha);

            // Find all projectiles
            ProjectileHit[] projectiles = Object.FindObjectsOfType<ProjectileHit>();

            // Every projectile in the scene is checked each frame, and only distance decides
            // whether it is caught.
            foreach (var p in projectiles)
            {
                if (p == null || p.gameObject == null) continue;
                
                int instanceId = p.gameObject.GetInstanceID();
                if (interceptedBullets.Contains(instanceId)) continue;
                // A bullet with no owner passes this check, so it is still caught and destroyed;
                // it just deals no damage back.
                if (p.ownPlayer == player) continue; // Don't reflect own bullets

                float dist = Vector2.Distance(p.transform.position, player.transform.position);
                if (dist < interceptRadius)
                {
                    interceptedBullets.Add(instanceId);
                    
                    // Calculate reflected damage from gun damage
                    Player originalOwner = p.ownPlayer;
                    // 55 is the base used when no Gun is found. A found gun's damage is scaled by
                    // 55, so a damage of 1.0 gives 55 and 0.5 gives 27.5.
                    float reflectDamage = 55f;
                    
                    // Try to calculate from the projectile's gun component if available
                    Gun projectileGun = p.GetComponent<Gun>();
                    if (projectileGun != null)
                    {
                        reflectDamage = projectileGun.damage * 55f;
                    }
                    else if (originalOwner != null)
                    {
                        // Fallback: Use owner's current gun damage
                        Gun ownerGun = originalOwner.data.weaponHandler.gun;
                        // The fallback reads the gun the owner holds now, not anything stored on
                        // the bullet.
                        reflectDamage = ownerGun.damage * 55f;
                    }
                    
                    // Visual at destruction point
                    SpawnReflectVisual(p.transform.position);
                    
                    // Destroy the incoming projectile
                    Destroy(p.gameObject);
                    
                    // Deal reflected damage
                    if (originalOwner != null && !originalOwner.data.dead)
                    {
                        // Direction from Wonder to original owner
                        Vector2 reflectDir = ((Vector2)originalOwner.transform.position - (Vector2)player.transform.position).normalized;
                        
                        // The bullet's position is read for the ring effect before Destroy, and
                        // Unity defers Destroy to the end of the frame. Damage is sent as
                        // reflectDamage along Vector2.up with this player's position as the
                        // source. The knockback is a 2000 impulse along the unit direction from
                        // this player to the owner.
                        originalOwner.data.healthHandler.CallTakeDamage(reflectDamage * Vector2.up, 
                            player.transform.position, null, null, true, HealthHandler.DamageSource.Normal);
                        
                        // Knockback
                        originalOwner.data.healthHandler.CallTakeForce(reflectDir * 2000f, ForceMode2D.Impulse, false, true, 0f);
                        
                        // Damage visual
                        SpawnDamageVisual(originalOwner.transform.position);
                    }
                }
            }

            // Cleanup
            if (interceptedBullets.Count > 100) interceptedBullets.Clear();
        }

        /// <summary>
        /// Builds a parent at the catch point with three rings that start at zero scale. Each ring
        /// gets a newly drawn ring sprite, and sorting orders 100 to 102 stack them in creation
        /// order.
        /// </summary>
        private void SpawnReflectVisual(Vector3 position)
        {
            GameObject visual = new GameObject("ReflectVisual");
            visual.transform.position = position;

            // Create layered rings
            for (int i = 0; i < 3; i++)
            {
                GameObject ring = new GameObject("Ring" + i);
                ring.transform.SetParent(visual.transform);
                ring.transform.localPosition = Vector3.zero;
                ring.transform.localScale = Vector3.zero;

                SpriteRenderer sr = ring.AddComponent<SpriteRenderer>();
                sr.sprite = CreateRingSprite();
                sr.sortingOrder = 100 + i;
                
                if (i == 0) sr.color = new Color(1f, 0.3f, 0.3f, 0.9f);
                else if (i == 1) sr.color = new Color(1f, 0.1f, 0.1f, 0.7f);
                else sr.color = new Color(0.8f, 0.0f, 0.0f, 0.5f);
            }

            // The animator is added after the rings exist, because it drives whatever children the
            // parent holds.
            visual.AddComponent<ReflectRingVisual>();
        }

        /// <summary>
        /// The five sparks all start stacked at the centre; ReflectSparkVisual spreads them into a
        /// rotating circle.
        /// </summary>
        private void SpawnDamageVisual(Vector3 position)
        {
            GameObject visual = new GameObject("ReflectDamage");
            visual.transform.position = position;

            // Create spark effects
            for (int i = 0; i < 5; i++)
            {
                GameObject spark = new GameObject("Spark" + i);
                spark.transform.SetParent(visual.transform);
                spark.transform.localPosition = Vector3.zero;
                spark.transform.localScale = Vector3.one * 0.2f;

                SpriteRenderer sr = spark.AddComponent<SpriteRenderer>();
                sr.sprite = CreateCircleSprite();
                sr.color = new Color(1f, 0.2f, 0.2f, 1f);
                sr.sortingOrder = 150;
            }

            visual.AddComponent<ReflectSparkVisual>();
        }

        void OnDestroy()
        {
            // The aura is a child of the player rather than of this component, so it is handed to
            // CardArtManager.DestroySprites and destroyed here.
            if (auraVisual != null) { CardArtManager.DestroySprites(auraVisual); Destroy(auraVisual); }
        }

        /// <summary>
        /// Draws a radial fade: alpha is 1 at the centre and falls linearly to 0 at radius 16. For
        /// example, pixel (16,24) is 8 from the centre, so its alpha is 0.5. At 100 pixels per
        /// unit, the sprite is 0.32 units wide.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
            int size = 32;
            Texture2D texture = new Texture2D(size, size);
            float radius = size / 2f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(radius, radius));
                    texture.SetPixel(x, y, dist <= radius ? new Color(1f, 1f, 1f, 1f - (dist / radius)) : Color.clear);
                }
            }
            
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// Draws a 3-pixel band: pixels whose distance from the centre is between 13 and 16 are
        /// white, and all others are clear.
        /// </summary>
        private Sprite CreateRingSprite()
        {
            int size = 32;
            Texture2D texture = new Texture2D(size, size);
            float radius = size / 2f;
            float innerRadius = radius - 3f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(radius, radius));
                    texture.SetPixel(x, y, dist <= radius && dist >= innerRadius ? Color.white : Color.clear);
                }
            }
            
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    // Ring expand effect for Wonder of U reflect
    public class ReflectRingVisual : MonoBehaviour
    {
        /// <summary>
        /// Ring i waits i·0.05 s, then grows from scale 0 to 4 and fades over the rest of the 0.35
        /// s. For example, ring 2 at timer 0.225 has t = 0.125/0.25 = 0.5, so scale 2 and alpha
        /// 0.45.
        /// </summary>
        private float duration = 0.35f;
        private float timer = 0f;

        void Update()
        {
            timer += Time.deltaTime;
            
            // Expand each ring with different timing
            int index = 0;
            foreach (Transform ring in transform)
            {
                float delay = index * 0.05f;
                // Before its delay, timer − delay is negative and clamps to 0, so a late ring
                // stays invisible at zero scale.
                float ringT = Mathf.Clamp01((timer - delay) / (duration - delay));
                
                float scale = Mathf.Lerp(0f, 4f, ringT);
                ring.localScale = Vector3.one * scale;
                
                SpriteRenderer sr = ring.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    Color c = sr.color;
                    // This alpha replaces the one set at spawn, so all three rings fade from 0.9
                    // alike and differ only in tint.
                    c.a = Mathf.Lerp(0.9f, 0f, ringT);
                    sr.color = c;
                }
                index++;
            }
            
            // The extra 0.1 s leaves the finished, fully faded rings in place briefly before the
            // parent goes.
            if (timer >= duration + 0.1f)
                Destroy(gameObject);
        }

        void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }

    // Spark burst effect
    public class ReflectSparkVisual : MonoBehaviour
    {
        /// <summary>
        /// t runs from 0 to 1 over 0.25 s. The sparks start 72° apart, turn 3 radians together and
        /// move out to radius 1.5 while shrinking and fading. At t = 0.5 the radius is 0.75, the
        /// scale 0.1 and the alpha 0.5.
        /// </summary>
        private float duration = 0.25f;
        private float timer = 0f;

        void Update()
        {
            timer += Time.deltaTime;
            float t = timer / duration;
            
            int index = 0;
            foreach (Transform spark in transform)
            {
                float angle = index * (Mathf.PI * 2f / 5f) + t * 3f;
                float radius = t * 1.5f;
                
                spark.localPosition = new Vector3(
                    Mathf.Cos(angle) * radius,
                    Mathf.Sin(angle) * radius,
                    0f
                );
                
                SpriteRenderer sr = spark.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    sr.color = new Color(1f, 0.2f, 0.2f, 1f - t);
                }
                
                spark.localScale = Vector3.one * (0.2f * (1f - t));
                index++;
            }
            
            if (timer >= duration)
                Destroy(gameObject);
        }

        void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
