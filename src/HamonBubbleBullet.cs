/*
 * Gives bubble projectiles an extra hit against Stone Mask holders, resolved when the projectile
 * object is destroyed. OnDestroy looks for the nearest living non-owner player within 2 units of
 * where the projectile ended. If that player has StoneMaskEffect but not UltimateLifeFormEffect,
 * they take bonusDamage and a ring visual is spawned. BubbleHamonHitVisual then grows and fades
 * that ring over 0.3 seconds and destroys itself.
 */
using UnityEngine;

namespace JojoCards
{
    public class HamonBubbleBullet : MonoBehaviour
    {
        /// <summary>
        /// Set by HamonBubblesEffect right after AddComponent; a null owner makes OnDestroy do
        /// nothing.
        /// </summary>
        public Player owner;
        public float bonusDamage;
        private bool hasHit;

        private void OnDestroy()
        {
            // hasHit limits the bonus to one application per component.
            if (hasHit || owner == null) return;
            hasHit = true;

            // Starting at 2 makes this the search radius: only players strictly closer than 2
            // units can be picked.
            float closestDistance = 2f;
            Player targetPlayer = null;

            foreach (Player player in PlayerManager.instance.players)
            {
                if (player == owner || player.data.dead) continue;
                float distance = Vector2.Distance(player.transform.position, transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    targetPlayer = player;
                }
            }

            if (targetPlayer != null)
            {
                bool isVampire = targetPlayer.GetComponent<StoneMaskEffect>() != null;
                bool isUltimate = targetPlayer.GetComponent<UltimateLifeFormEffect>() != null;

                // UltimateLifeFormEffect cancels the bonus even when StoneMaskEffect is present.
                if (isVampire && !isUltimate)
                {
                    targetPlayer.data.healthHandler.CallTakeDamage(bonusDamage * Vector2.up, transform.position);
                    SpawnHamonHitVisual(targetPlayer.transform.position);
                }
            }
        }

        private void SpawnHamonHitVisual(Vector3 position)
        {
            GameObject hitVis = new GameObject("BubbleHamonHit") { transform = { position = position } };
            SpriteRenderer sr = hitVis.AddComponent<SpriteRenderer>();
            sr.sprite = CreateRingSprite();
            sr.color = new Color(1f, 0.85f, 0f, 0.8f);
            sr.sortingOrder = 150;
            
            // Starts at zero scale, so the ring is invisible until BubbleHamonHitVisual's first
            // Update grows it.
            hitVis.transform.localScale = Vector3.zero;
            hitVis.AddComponent<BubbleHamonHitVisual>();
        }

        private Sprite CreateRingSprite()
        {
            // Ring texture: pixels between 29 and 32 pixels from the centre are white and the rest
            // transparent; the gold colour comes from the renderer tint.
            int size = 64;
            Texture2D texture = new Texture2D(size, size);
            float center = size / 2f;
            float outerRadius = size / 2f;
            float innerRadius = outerRadius - 3f;
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float distance = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                if (distance <= outerRadius && distance >= innerRadius)
                    texture.SetPixel(x, y, Color.white);
                else
                    texture.SetPixel(x, y, Color.clear);
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    public class BubbleHamonHitVisual : MonoBehaviour
    {
        private float timer = 0f;
        private float duration = 0.3f;
        private SpriteRenderer sr;

        private void Start() { sr = GetComponent<SpriteRenderer>(); }

        private void Update()
        {
            timer += Time.deltaTime;
            // Example: at 0.15 s progress is 0.5, which gives scale 2 and alpha 0.4.
            float progress = timer / duration;

            float scale = Mathf.Lerp(0f, 4f, progress);
            transform.localScale = Vector3.one * scale;

            if (sr != null)
            {
                float alpha = 0.8f * (1f - progress);
                sr.color = new Color(1f, 0.85f, 0f, alpha);
            }

            if (timer >= duration)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Runs for the ring object's own sprites when it destroys itself after the 0.3 s.
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
