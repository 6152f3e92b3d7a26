/*
 * Adds a flat damage bonus against Stone Mask holders to ordinary shots and draws a gold ring
 * where it lands. HamonBullet resolves the bonus when its projectile is destroyed, picking the
 * nearest living non-owner player within 2 units. HamonHitVisual builds its own ring sprite in
 * Start, then grows it to 4 times scale while fading it over 0.3 seconds before destroying itself.
 */
using UnityEngine;

namespace JojoCards
{
    public class HamonBullet : MonoBehaviour
    {
        /// <summary>
        /// Filled in by HamonEffect; with no owner, OnDestroy does nothing.
        /// </summary>
        public Player owner;
        public float bonusDamage;
        private bool hasHit;

        private void OnDestroy()
        {
            // The hasHit flag keeps the bonus to one application per projectile.
            if (hasHit || owner == null) return;
            hasHit = true;

            float closestDistance = 2f;
            Player targetPlayer = null;

            foreach (Player player in PlayerManager.instance.players)
            {
                if (player == owner || player.data.dead) continue;
                float distance = Vector2.Distance(player.transform.position, transform.position);
                // Strict less-than against an initial 2 means a player exactly 2 units away is not
                // chosen, and ties keep the earlier player in list order.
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

                // Only Stone Mask holders without UltimateLifeFormEffect take the bonus; every
                // other target gets nothing extra.
                if (isVampire && !isUltimate)
                {
                    // The damage vector points up with length bonusDamage, so a bonus of 50
                    // reaches the health handler as 50 damage.
                    targetPlayer.data.healthHandler.CallTakeDamage(bonusDamage * Vector2.up, transform.position);
                    SpawnHamonHitVisual(targetPlayer.transform.position);
                }
            }
        }

        private void SpawnHamonHitVisual(Vector3 position)
        {
            GameObject hitVis = new GameObject("HamonHit") { transform = { position = position } };
            hitVis.AddComponent<HamonHitVisual>();
        }
    }

    public class HamonHitVisual : MonoBehaviour
    {
        private float timer = 0f;
        private float duration = 0.3f;
        private SpriteRenderer sr;

        private void Start()
        {
            sr = gameObject.AddComponent<SpriteRenderer>();
            sr.sprite = CreateRingSprite();
            sr.color = new Color(1f, 0.85f, 0f, 0.8f);
            sr.sortingOrder = 150;
            // Zero scale hides the ring until the first Update sets it.
            transform.localScale = Vector3.zero;
        }

        private void Update()
        {
            timer += Time.deltaTime;
            float progress = timer / duration;

            // Lerp clamps at 4, so a frame past the duration still gives scale 4.
            float scale = Mathf.Lerp(0f, 4f, progress);
            transform.localScale = Vector3.one * scale;

            // Example: 0.15 s in, alpha is 0.8 × 0.5 = 0.4.
            float alpha = 0.8f * (1f - progress);
            sr.color = new Color(1f, 0.85f, 0f, alpha);

            if (timer >= duration)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }

        private Sprite CreateRingSprite()
        {
            int size = 64;
            Texture2D texture = new Texture2D(size, size);
            float center = size / 2f;
            float outerRadius = size / 2f;
            // The ring is 3 pixels thick at the edge of a 64-pixel texture, which is 0.64 units
            // wide at 100 pixels per unit.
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
}
