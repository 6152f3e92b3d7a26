/*
 * Moves a homing projectile that steers each frame toward the closest living player other than its
 * owner, bends away from nearby terrain, and resolves a hit by distance rather than by physics
 * contact. Update runs the whole loop in order: the lifetime check, FindNearestEnemy, AvoidTerrain
 * (which uses IsPlayer to skip player colliders), the move, and then a distance test against every
 * player. A blocked hit sends the damage back to the owner, and an unblocked one damages and
 * knocks back the target. Short-lived effect objects use procedurally drawn sprites, and the small
 * visual components below animate them and then destroy themselves.
 */
using UnityEngine;
using UnboundLib;

namespace JojoCards
{
    public class SmoothReturnBullet : MonoBehaviour
    {
        /// <summary>
        /// owner and damage are not assigned in this class, so they must be set after AddComponent.
        /// owner is never targeted and is the one who takes reflected damage.
        /// </summary>
        public Player owner;
        public float damage;
        /// <summary>
        /// Steering heading, also used for the raycasts and the knockback. It changes only once a
        /// target exists, and it is re-normalized after each blend.
        /// </summary>
        public Vector2 direction;
        private float timer;
        private float speed = 20f;
        /// <summary>
        /// Steering rate: at 60 fps each frame moves direction about 8% (5/60) of the way toward
        /// the target.
        /// </summary>
        private float turnSpeed = 5f;
        private float lifetime = 6f;
        private bool hasHit;
        private float pulseTimer;

        private void Update()
        {
            timer += Time.deltaTime;
            pulseTimer += Time.deltaTime;

            if (timer >= lifetime || hasHit)
            {
                Destroy(gameObject);
                return;
            }

            Player nearestEnemy = FindNearestEnemy();
            if (nearestEnemy != null)
            {
                Vector2 toEnemy = ((Vector2)nearestEnemy.transform.position - (Vector2)transform.position).normalized;
                // Vector2.Lerp clamps its factor at 1, so any frame longer than 0.2 s snaps
                // straight to the target heading. Normalizing restores unit length, because
                // blending two unit vectors gives a shorter one.
                direction = Vector2.Lerp(direction, toEnemy, turnSpeed * Time.deltaTime).normalized;
            }

            Vector2 avoidance = AvoidTerrain();
            // Avoidance is weighted by half and affects only this frame's heading; it is never
            // stored in direction, so it does not build up. Example: direction (1,0) plus a ground
            // push of (0,1.33) × 0.5 gives (1,0.67), which normalizes to about (0.83,0.55).
            Vector2 finalDirection = (direction + avoidance * 0.5f).normalized;

            transform.position += (Vector3)(finalDirection * speed * Time.deltaTime);

            float angle = Mathf.Atan2(finalDirection.y, finalDirection.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0, 0, angle);

            // Scale pulses between 0.6 and 0.8, about once every 1.05 s (2π/6).
            float scale = 0.7f + Mathf.Sin(pulseTimer * 6f) * 0.1f;
            transform.localScale = Vector3.one * scale;

            // Hits are found by distance, not by collision. The first living non-owner within 1.5
            // units, in PlayerManager's list order, is the only player hit.
            foreach (Player player in PlayerManager.instance.players)
            {
                if (player != owner && !player.data.dead && 
                    Vector2.Distance(transform.position, player.transform.position) < 1.5f)
                {
                    hasHit = true;

                    // A blocking target reflects the damage onto the owner, applied at the owner's
                    // own position. If the owner is null or dead, only the block ring appears and
                    // nobody takes damage.
                    if (player.data.block.IsBlocking())
                    {
                        if (owner != null && !owner.data.dead)
                        {
                            owner.data.healthHandler.CallTakeDamage(
                                damage * Vector2.up, 
                                owner.transform.position);
                            
                            SpawnDamageBackVisual(owner.transform.position);
                        }
                        SpawnBlockVisual(player.transform.position);
                    }
                    else
                    {
                        // The knockback impulse uses direction, without this frame's terrain
                        // avoidance, scaled by 1000.
                        player.data.healthHandler.CallTakeDamage(
                            damage * Vector2.up, 
                            transform.position);
                        player.data.healthHandler.CallTakeForce(
                            direction * 1000f, 
                            ForceMode2D.Impulse, 
                            false);
                        SpawnHitVisual(player.transform.position);
                    }

                    // Destroy is deferred to the end of the frame, so this return is what stops
                    // further players from being checked and hit in the same frame.
                    Destroy(gameObject);
                    return;
                }
            }
        }

        /// <summary>
        /// Sums a push vector from four raycasts. Each hit weighs more the closer it is, dropping
        /// linearly to zero at the ray's full length. Example: a wall 1 unit along the 3-unit
        /// forward ray adds its normal × (1 − 1/3) × 3 = 2.
        /// </summary>
        private Vector2 AvoidTerrain()
        {
            Vector2 avoid = Vector2.zero;
            float raycastDist = 3.0f;

            RaycastHit2D forward = Physics2D.Raycast(transform.position, direction, raycastDist);
            if (forward.collider != null && !IsPlayer(forward.collider))
            {
                avoid += forward.normal * (1f - forward.distance / raycastDist) * 3f;
            }

            Vector2 left = new Vector2(-direction.y, direction.x);
            Vector2 right = new Vector2(direction.y, -direction.x);

            // Side rays are 1.5 units long and unscaled, and a hit on one side pushes toward the
            // other. For example, a hit 0.75 units to the left adds right × 0.5.
            RaycastHit2D sideLeft = Physics2D.Raycast(transform.position, left, raycastDist * 0.5f);
            if (sideLeft.collider != null && !IsPlayer(sideLeft.collider))
            {
                avoid += right * (1f - sideLeft.distance / (raycastDist * 0.5f));
            }

            RaycastHit2D sideRight = Physics2D.Raycast(transform.position, right, raycastDist * 0.5f);
            if (sideRight.collider != null && !IsPlayer(sideRight.collider))
            {
                avoid += left * (1f - sideRight.distance / (raycastDist * 0.5f));
            }

            // Ground check
            RaycastHit2D down = Physics2D.Raycast(transform.position, Vector2.down, 1.5f);
            if (down.collider != null && !IsPlayer(down.collider))
            {
                // The ground push reaches 2 at most. Terrain 0.5 units below adds up × (1 −
                // 0.5/1.5) × 2 ≈ 1.33.
                avoid += Vector2.up * (1f - down.distance / 1.5f) * 2f;
            }

            return avoid;
        }

        /// <summary>
        /// True when the collider's root is a player's transform, when it sits on the player object
        /// itself, or when it is one of that player's child colliders. GetComponentsInChildren runs
        /// for each player on every call, and AvoidTerrain may call this four times per frame.
        /// </summary>
        private bool IsPlayer(Collider2D col)
        {
            foreach (Player p in PlayerManager.instance.players)
            {
                if (col.transform.root == p.transform || col.gameObject == p.gameObject)
                    return true;
                    
                Collider2D[] colliders = p.GetComponentsInChildren<Collider2D>();
                foreach (Collider2D c in colliders)
                {
                    if (c == col) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the closest living player other than owner, or null when there is none. On equal
        /// distances, the earlier player in the list wins.
        /// </summary>
        private Player FindNearestEnemy()
        {
            Player nearest = null;
            float nearestDist = float.MaxValue;

            foreach (Player p in PlayerManager.instance.players)
            {
                if (p != owner && !p.data.dead)
                {
                    float dist = Vector2.Distance(transform.position, p.transform.position);
                    if (dist < nearestDist)
                    {
                        nearestDist = dist;
                        nearest = p;
                    }
                }
            }
            return nearest;
        }

        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }

        /// <summary>
        /// Places four spark children at the hit point, and each one draws its own new circle
        /// texture. SmoothSparkVisual's angle step is hard-coded for four children, so changing
        /// this loop count means changing that step too.
        /// </summary>
        private void SpawnHitVisual(Vector3 position)
        {
            GameObject hit = new GameObject("SmoothHit");
            hit.transform.position = position;
            
            for (int i = 0; i < 4; i++)
            {
                GameObject spark = new GameObject("Spark" + i);
                spark.transform.SetParent(hit.transform);
                spark.transform.localPosition = Vector3.zero;
                spark.transform.localScale = Vector3.one * 0.2f;
                
                SpriteRenderer sr = spark.AddComponent<SpriteRenderer>();
                sr.sprite = CreateCircleSprite();
                sr.color = new Color(1f, 0.85f, 0f, 1f);
                sr.sortingOrder = 150;
            }

            hit.AddComponent<SmoothSparkVisual>();
        }

        private void SpawnBlockVisual(Vector3 position)
        {
            GameObject block = new GameObject("SmoothBlocked");
            block.transform.position = position;
            
            SpriteRenderer sr = block.AddComponent<SpriteRenderer>();
            sr.sprite = CreateRingSprite();
            sr.color = new Color(0.5f, 0.5f, 1f, 0.8f);
            sr.sortingOrder = 150;

            block.transform.localScale = Vector3.zero;
            block.AddComponent<SmoothBlockVisual>();
        }

        private void SpawnDamageBackVisual(Vector3 position)
        {
            GameObject dmgBack = new GameObject("DamageBack");
            dmgBack.transform.position = position;
            
            SpriteRenderer sr = dmgBack.AddComponent<SpriteRenderer>();
            sr.sprite = CreateRingSprite();
            sr.color = new Color(1f, 0f, 0f, 0.7f);
            sr.sortingOrder = 150;

            dmgBack.transform.localScale = Vector3.zero;
            dmgBack.AddComponent<DamageBackVisual>();
        }

        /// <summary>
        /// Draws a 16×16 filled disc: a pixel is white when its corner coordinate lies within 8 of
        /// (8,8), and transparent otherwise. At 100 pixels per unit the sprite is 0.16 units wide
        /// before scaling.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
            int res = 16;
            Texture2D tex = new Texture2D(res, res);
            float center = res / 2f;
            float radius = res / 2f;
            
            for (int y = 0; y < res; y++)
            {
                for (int x = 0; x < res; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    tex.SetPixel(x, y, dist <= radius ? Color.white : Color.clear);
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, res, res), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// A 32×32 ring made of the pixels between distance 13 and 16 from the centre, a 3-pixel
        /// band 0.32 units across.
        /// </summary>
        private Sprite CreateRingSprite()
        {
            int res = 32;
            Texture2D tex = new Texture2D(res, res);
            float center = res / 2f;
            float outer = res / 2f;
            float inner = outer - 3f;
            
            for (int y = 0; y < res; y++)
            {
                for (int x = 0; x < res; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    tex.SetPixel(x, y, (dist <= outer && dist >= inner) ? Color.white : Color.clear);
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, res, res), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    /// <summary>
    /// An expanding ring that adds its own renderer in Start, grows for 0.4 s while fading, and
    /// then destroys itself.
    /// </summary>
    public class SmoothActivateVisual : MonoBehaviour
    {
        private float timer;
        private SpriteRenderer sr;
        
        private void Start()
        {
            sr = gameObject.AddComponent<SpriteRenderer>();
            sr.sprite = CreateRingSprite();
            sr.color = new Color(1f, 0.85f, 0f, 0.7f);
            sr.sortingOrder = 100;
            transform.localScale = Vector3.zero;
        }
        
        private void Update()
        {
            timer += Time.deltaTime;
            // progress runs from 0 to 1 over 0.4 s. At 0.2 s the ring has scale 1.5 and alpha
            // 0.35, and its 64-pixel sprite ends about 1.92 units across.
            float progress = timer / 0.4f;
            transform.localScale = Vector3.one * Mathf.Lerp(0f, 3f, progress);
            sr.color = new Color(1f, 0.85f, 0f, 0.7f * (1f - progress));
            if (timer >= 0.4f) Destroy(gameObject);
        }
        
        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
        
        private Sprite CreateRingSprite()
        {
            int res = 64;
            Texture2D tex = new Texture2D(res, res);
            float center = res / 2f;
            float outer = res / 2f;
            float inner = outer - 3f;
            
            for (int y = 0; y < res; y++)
            {
                for (int x = 0; x < res; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    tex.SetPixel(x, y, (dist <= outer && dist >= inner) ? Color.white : Color.clear);
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, res, res), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    public class SmoothSparkVisual : MonoBehaviour
    {
        private float timer;
        
        private void Update()
        {
            timer += Time.deltaTime;
            float progress = timer / 0.2f;
            
            int i = 0;
            foreach (Transform child in transform)
            {
                // Sparks start 90° apart, and the set turns 3 radians while moving out to 1.2
                // units. At progress 0.5 the second spark sits at angle π/2 + 1.5, 0.6 units from
                // the centre.
                float angle = (i * Mathf.PI * 2 / 4) + progress * 3f;
                float dist = progress * 1.2f;
                child.localPosition = new Vector3(
                    Mathf.Cos(angle) * dist,
                    Mathf.Sin(angle) * dist,
                    0
                );
                
                SpriteRenderer sr = child.GetComponent<SpriteRenderer>();
                if (sr != null) sr.color = new Color(1f, 0.85f, 0f, 1f - progress);
                child.localScale = Vector3.one * (0.2f * (1f - progress));
                i++;
            }
            
            if (timer >= 0.2f) Destroy(gameObject);
        }
        
        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }

    /// <summary>
    /// Grows the block ring from scale 0 to 3 over 0.3 s while its alpha fades from 0.8. The
    /// 32-pixel ring ends about 0.96 units across.
    /// </summary>
    public class SmoothBlockVisual : MonoBehaviour
    {
        private float timer;
        
        private void Update()
        {
            timer += Time.deltaTime;
            float progress = timer / 0.3f;
            transform.localScale = Vector3.one * Mathf.Lerp(0f, 3f, progress);
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.color = new Color(0.5f, 0.5f, 1f, 0.8f * (1f - progress));
            if (timer >= 0.3f) Destroy(gameObject);
        }
        
        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
    
    /// <summary>
    /// Same pattern for the reflected-damage ring: scale goes from 0 to 2 over 0.4 s, alpha fades
    /// from 0.7, and it ends about 0.64 units across.
    /// </summary>
    public class DamageBackVisual : MonoBehaviour
    {
        private float timer;
        
        private void Update()
        {
            timer += Time.deltaTime;
            float progress = timer / 0.4f;
            transform.localScale = Vector3.one * Mathf.Lerp(0f, 2f, progress);
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.color = new Color(1f, 0f, 0f, 0.7f * (1f - progress));
            if (timer >= 0.4f) Destroy(gameObject);
        }
        
        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
