/*
 * Drops a projectile straight down, damages the first living non-owner player it comes near, and
 * spawns a short burst when it hits a player or lands on another collider. RainBullet's Update
 * moves it, tests players and raycasts for ground each frame. On either outcome it creates a new
 * object carrying RainHitVisual or RainSplashVisual, then destroys itself. Those visuals animate
 * their own sprites briefly and then destroy themselves. An untouched drop is removed after three
 * seconds.
 */
using UnityEngine;

namespace JojoCards
{
    public class RainBullet : MonoBehaviour
    {
        public Player owner;
        /// <summary>
        /// Sent as damage * Vector2.up, a vector whose length equals this value; the shown health
        /// handler takes that length off health, so 12 by default.
        /// </summary>
        public float damage = 12f;
        private float fallSpeed = 18f;
        private float lifetime = 3f;
        private float timer = 0f;
        private bool hasHit = false;

        void Update()
        {
            timer += Time.deltaTime;
            if (timer >= lifetime)
            {
                UnityEngine.Object.Destroy(gameObject);
                // Destroy only takes effect after the frame, so the return keeps the rest of
                // Update from running on a drop that is already leaving.
                return;
            }

            transform.position += Vector3.down * fallSpeed * Time.deltaTime;

            // Damage check (skip owner)
            if (!hasHit)
            {
                foreach (Player p in PlayerManager.instance.players)
                {
                    if (p == owner) continue;
                    if (p.data.dead) continue;
                    // This is a distance test against each player's pivot, not a collider overlap,
                    // so body size does not matter.
                    if (Vector2.Distance(transform.position, p.transform.position) < 1.2f)
                    {
                        hasHit = true;
                        p.data.healthHandler.CallTakeDamage(damage * Vector2.up, transform.position, null, null, true, HealthHandler.DamageSource.Normal);
                        SpawnHitVisual();
                        UnityEngine.Object.Destroy(gameObject);
                        // Without this return the ground check below could also spawn a splash on
                        // the same frame.
                        return;
                    }
                }
            }

            // Ground check
            RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, fallSpeed * Time.deltaTime + 0.1f);
            // The ray reaches just past this frame's step. At 60 frames a second that is about 0.3
            // + 0.1 = 0.4 units, so a surface is found before a steady fall could carry the drop
            // through it.
            if (hit.collider != null)
            {
                bool isPlayer = false;
                foreach (Player p in PlayerManager.instance.players)
                {
                    // A collider belongs to a player when its root or its own object is the
                    // player, or when it is one of the player's child colliders. Player hits are
                    // left to the distance test, so the drop falls on past a player's body.
                    if (hit.collider.transform.root == p.transform || hit.collider.gameObject == p.gameObject)
                    {
                        isPlayer = true;
                        break;
                    }
                    Collider2D[] cols = p.GetComponentsInChildren<Collider2D>();
                    foreach (Collider2D col in cols)
                    {
                        if (col == hit.collider)
                        {
                            isPlayer = true;
                            break;
                        }
                    }
                    if (isPlayer) break;
                }

                if (!isPlayer)
                {
                    SpawnSplashVisual();
                    UnityEngine.Object.Destroy(gameObject);
                }
            }
        }

        void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }

        void SpawnHitVisual()
        {
            // The four sparks start stacked at the hit point and RainHitVisual spreads them out.
            // Each spark gets its own newly made dot texture.
            GameObject visual = new GameObject("RainHit");
            visual.transform.position = transform.position;
            for (int i = 0; i < 4; i++)
            {
                GameObject spark = new GameObject("Spark" + i);
                spark.transform.SetParent(visual.transform);
                spark.transform.localPosition = Vector3.zero;
                spark.transform.localScale = Vector3.one * 0.25f;
                SpriteRenderer sr = spark.AddComponent<SpriteRenderer>();
                sr.sprite = CreateDotSprite();
                sr.color = new Color(0.4f, 0.7f, 1f, 1f);
                sr.sortingOrder = 150;
            }
            visual.AddComponent<RainHitVisual>();
        }

        void SpawnSplashVisual()
        {
            GameObject visual = new GameObject("RainSplash");
            visual.transform.position = transform.position;
            SpriteRenderer sr = visual.AddComponent<SpriteRenderer>();
            sr.sprite = CreateDotSprite();
            sr.color = new Color(0.4f, 0.7f, 1f, 0.6f);
            sr.sortingOrder = 100;
            visual.transform.localScale = Vector3.one * 0.2f;
            visual.AddComponent<RainSplashVisual>();
        }

        Sprite CreateDotSprite()
        {
            int size = 8;
            Texture2D tex = new Texture2D(size, size);
            // Centre and radius are both 4 on the 8-pixel grid. Pixel (4, 0) is exactly 4 away and
            // stays white, while corner (0, 0), about 5.66 away, becomes clear. At 100 pixels per
            // unit the sprite is 0.08 units across before scaling.
            float c = size / 2f;
            float r = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(c, c));
                    tex.SetPixel(x, y, dist <= r ? Color.white : Color.clear);
                }
            }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    public class RainHitVisual : MonoBehaviour
    {
        private float timer = 0f;
        private float duration = 0.25f;

        void Update()
        {
            timer += Time.deltaTime;
            float t = timer / duration;
            int i = 0;
            foreach (Transform child in transform)
            {
                // t runs from 0 to 1 over 0.25 seconds. The four children start 90 degrees apart,
                // turn 3 radians and move out to 1.2 units. At t = 0.5 each spark is 0.6 units
                // out, half transparent and at scale 0.125.
                float angle = i * Mathf.PI * 2f / 4f + t * 3f;
                float spread = t * 1.2f;
                child.localPosition = new Vector3(Mathf.Cos(angle) * spread, Mathf.Sin(angle) * spread, 0f);
                SpriteRenderer sr = child.GetComponent<SpriteRenderer>();
                if (sr != null) sr.color = new Color(0.4f, 0.7f, 1f, 1f - t);
                child.localScale = Vector3.one * (0.25f * (1f - t));
                i++;
            }
            if (timer >= duration)
                UnityEngine.Object.Destroy(gameObject);
        }

        void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }

    public class RainSplashVisual : MonoBehaviour
    {
        private float timer = 0f;
        private float duration = 0.2f;

        void Update()
        {
            timer += Time.deltaTime;
            float t = timer / duration;
            // Lerp clamps t, so the disc grows from 0.2 to 0.8 and stops there. At t = 0.5 it is
            // at scale 0.5 with alpha 0.3.
            float scale = Mathf.Lerp(0.2f, 0.8f, t);
            transform.localScale = Vector3.one * scale;
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.color = new Color(0.4f, 0.7f, 1f, 0.6f * (1f - t));
            if (timer >= duration)
                UnityEngine.Object.Destroy(gameObject);
        }

        void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
