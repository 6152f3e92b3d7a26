/*
 * In Start, gives its player 1000 more maximum health, heals them to full and multiplies gun
 * damage by 1.8, then draws a pulsing violet aura parented to the player and a floating banner.
 * OnDestroy removes the aura and undoes both stat changes. It skips the stat part if Start never
 * ran. AnnouncementFloat raises the banner, fades it over the last 40 percent of three seconds and
 * destroys it. The circle, ring and square sprites are built as textures at runtime.
 */
using UnityEngine;

namespace JojoCards
{
    public class UltimateLifeFormEffect : MonoBehaviour
    {
        private Player player;
        private GameObject auraVisual;
        private SpriteRenderer auraSprite;
        private SpriteRenderer innerAuraSprite;

        void Start()
        {
            player = GetComponent<Player>();
            // Massive health boost
            player.data.MaxHealth += 1000f;
            // Sets health to the new maximum, a full heal rather than just adding 1000.
            player.data.health = player.data.MaxHealth;

            // Damage boost
            // This multiplies the current damage, so it compounds with modifiers already applied.
            // For example, 50 becomes 90.
            player.data.weaponHandler.gun.damage *= 1.8f;

            CreateAura();
            ShowAnnouncement();
        }

        void CreateAura()
        {
            auraVisual = new GameObject("UltimateAura");
            // Parenting makes the aura follow the player. Its scale of 3 is overwritten each frame
            // by Update.
            auraVisual.transform.SetParent(player.transform);
            auraVisual.transform.localPosition = Vector3.zero;
            auraVisual.transform.localScale = Vector3.one * 3f;

            // Outer violet aura
            auraSprite = auraVisual.AddComponent<SpriteRenderer>();
            auraSprite.sprite = CreateCircleSprite();
            auraSprite.color = new Color(0.5f, 0f, 0.8f, 0.08f);
            // Negative sorting orders draw the aura behind sprites at order 0.
            auraSprite.sortingOrder = -2;

            // Inner pulse
            GameObject innerAura = new GameObject("InnerAura");
            innerAura.transform.SetParent(auraVisual.transform);
            innerAura.transform.localPosition = Vector3.zero;
            // As a child, it is scaled by its parent as well: 0.6 of 3 gives 1.8 times the
            // 0.64-unit sprite.
            innerAura.transform.localScale = Vector3.one * 0.6f;
            innerAuraSprite = innerAura.AddComponent<SpriteRenderer>();
            innerAuraSprite.sprite = CreateCircleSprite();
            innerAuraSprite.color = new Color(0.8f, 0f, 1f, 0.05f);
            innerAuraSprite.sortingOrder = -1;

            // Ring
            GameObject ring = new GameObject("AuraRing");
            ring.transform.SetParent(auraVisual.transform);
            ring.transform.localPosition = Vector3.zero;
            // Both sprites are 64 pixels wide, so the ring traces the outer circle's edge.
            ring.transform.localScale = Vector3.one;
            var ringSr = ring.AddComponent<SpriteRenderer>();
            ringSr.sprite = CreateRingSprite();
            ringSr.color = new Color(0.6f, 0f, 1f, 0.12f);
            ringSr.sortingOrder = -1;
        }

        void ShowAnnouncement()
        {
            GameObject go = new GameObject("UltimateAnnounce");
            go.transform.position = player.transform.position + Vector3.up * 3f;

            // Background
            GameObject bg = new GameObject("BG");
            bg.transform.SetParent(go.transform);
            bg.transform.localPosition = Vector3.zero;
            bg.transform.localScale = new Vector3(5f, 0.8f, 1f);
            var bgSr = bg.AddComponent<SpriteRenderer>();
            bgSr.sprite = CreateSquareSprite();
            bgSr.color = new Color(0.3f, 0f, 0.5f, 0.8f);
            bgSr.sortingOrder = 299;

            // Text
            GameObject textObj = new GameObject("Text");
            textObj.transform.SetParent(go.transform);
            textObj.transform.localPosition = Vector3.zero;
            var tmp = textObj.AddComponent<TMPro.TextMeshPro>();
            tmp.text = "ULTIMATE LIFE FORM";
            tmp.fontSize = 5;
            tmp.alignment = TMPro.TextAlignmentOptions.Center;
            tmp.color = new Color(0.8f, 0f, 1f);
            tmp.sortingOrder = 300;

            // AnnouncementFloat moves the banner, fades it and destroys it after three seconds.
            go.AddComponent<AnnouncementFloat>();
        }

        void Update()
        {
            if (auraVisual == null) return;

            // Slow pulse of the aura
            float pulse = 3f + Mathf.Sin(Time.time * 1.5f) * 0.4f;
            // Scale swings from 2.6 to 3.4 around the 3 set in CreateAura. It runs on Time.time,
            // so the pulse continues from the global clock.
            auraVisual.transform.localScale = Vector3.one * pulse;

            if (auraSprite != null)
            {
                // Alpha varies from 0.05 to 0.11.
                float alpha = 0.08f + Mathf.Sin(Time.time * 2f) * 0.03f;
                auraSprite.color = new Color(0.5f, 0f, 0.8f, alpha);
            }

            if (innerAuraSprite != null)
            {
                // Inner scale ranges from 0.5 to 0.7 relative to the outer aura, so its world size
                // follows both pulses.
                float innerScale = 0.6f + Mathf.Sin(Time.time * 3f) * 0.1f;
                innerAuraSprite.transform.localScale = Vector3.one * innerScale;
            }
        }

        void OnDestroy()
        {
            if (auraVisual != null)
            {
                CardArtManager.DestroySprites(auraVisual);
                Destroy(auraVisual);
            }
            // If Start never ran, player is null and no stats are removed, since none were added.
            if (player == null) return;
            // Takes back what Start gave; health above the old maximum comes down to it.
            player.data.MaxHealth -= 1000f;
            player.data.health = Mathf.Min(player.data.health, player.data.MaxHealth);
            // Dividing by 1.8 exactly undoes the multiply only if any changes in between were
            // multiplicative. With an added 10 in between, 50 becomes 90, then 100, then about
            // 55.6 instead of 60.
            player.data.weaponHandler.gun.damage /= 1.8f;
        }

        /// <summary>
        /// Radial gradient: alpha falls linearly from 1 at the center to 0 at a radius of 32
        /// pixels, and pixels outside it are transparent. A pixel 16 pixels out gets alpha 0.5.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
            int size = 64;
            Texture2D tex = new Texture2D(size, size);
            float cx = size / 2f, cy = size / 2f, r = size / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x, y), new Vector2(cx, cy));
                    if (d <= r)
                    {
                        float alpha = 1f - (d / r);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                    }
                    else
                        tex.SetPixel(x, y, Color.clear);
                }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        private Sprite CreateRingSprite()
        {
            int size = 64;
            Texture2D tex = new Texture2D(size, size);
            float cx = size / 2f, cy = size / 2f, r = size / 2f;
            // Keeps only a band two pixels wide, between radius 30 and 32.
            float innerR = r - 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x, y), new Vector2(cx, cy));
                    if (d <= r && d >= innerR)
                        tex.SetPixel(x, y, Color.white);
                    else
                        tex.SetPixel(x, y, Color.clear);
                }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// Makes a new white 16x16 sprite on each call; callers tint it.
        /// </summary>
        private Sprite CreateSquareSprite()
        {
            int size = 16;
            Texture2D tex = new Texture2D(size, size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    tex.SetPixel(x, y, Color.white);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    /// <summary>
    /// Rises at 0.2 units per second with a small scale wobble for 3 seconds, starts fading at 1.8
    /// seconds and destroys its GameObject at 3 seconds.
    /// </summary>
    public class AnnouncementFloat : MonoBehaviour
    {
        private float duration = 3f;
        private float timer;

        void Update()
        {
            timer += Time.deltaTime;
            transform.position += Vector3.up * 0.2f * Time.deltaTime;
            float scale = 1f + Mathf.Sin(timer * 5f) * 0.05f;
            transform.localScale = Vector3.one * scale;

            if (timer > duration * 0.6f)
            {
                float fade = (timer - duration * 0.6f) / (duration * 0.4f);
                float alpha = Mathf.Lerp(1f, 0f, fade);
                foreach (var sr in GetComponentsInChildren<SpriteRenderer>())
                {
                    // Sprite alpha is multiplied every frame, so the factors compound and sprites
                    // fade faster than the text, whose alpha is set directly.
                    Color c = sr.color; c.a *= alpha; sr.color = c;
                }
                foreach (var tmp in GetComponentsInChildren<TMPro.TextMeshPro>())
                {
                    Color c = tmp.color; c.a = alpha; tmp.color = c;
                }
            }

            if (timer >= duration) Destroy(gameObject);
        }

        void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
