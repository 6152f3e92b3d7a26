/*
 * Makes the owner's shots carry a HamonBullet with a 50-point bonus against Stone Mask holders and
 * shows a faint pulsing gold aura around the owner. Start caches the player and gun, subscribes
 * OnShoot to fired projectiles and builds the aura as a child. Update animates the aura every
 * frame. OnDestroy unsubscribes and removes the aura, which is how removing the Hamon card ends
 * the effect.
 */
using UnityEngine;

namespace JojoCards
{
    public class HamonEffect : MonoBehaviour
    {
        private Player player;
        private Gun gun;
        private GameObject auraVisual;
        /// <summary>
        /// Copied into each HamonBullet at fire time, so a change here affects only projectiles
        /// fired afterwards.
        /// </summary>
        private float bonusDamageToVampire = 50f;

        private void Start()
        {
            player = GetComponent<Player>();
            gun = player.data.weaponHandler.gun;
            gun.ShootPojectileAction += OnShoot;
            CreateHamonAura();
        }

        private void OnShoot(GameObject projectile)
        {
            HamonBullet hamonBullet = projectile.AddComponent<HamonBullet>();
            hamonBullet.owner = player;
            hamonBullet.bonusDamage = bonusDamageToVampire;
        }

        private void CreateHamonAura()
        {
            auraVisual = new GameObject("HamonAura");
            auraVisual.transform.SetParent(player.transform);
            auraVisual.transform.localPosition = Vector3.zero;
            auraVisual.transform.localScale = Vector3.one * 1.5f;

            SpriteRenderer sr = auraVisual.AddComponent<SpriteRenderer>();
            sr.sprite = CreateCircleSprite();
            sr.color = new Color(1f, 0.85f, 0f, 0.06f);
            // Sorting order -1 puts it in front of the order -2 aura of
            // GreenGreenGrassOfHomeEffect and behind higher-order renderers in the same layer.
            sr.sortingOrder = -1;
        }

        private void Update()
        {
            if (auraVisual != null)
            {
                // Scale swings between 1.3 and 1.7.
                float pulse = 1.5f + Mathf.Sin(Time.time * 3f) * 0.2f;
                auraVisual.transform.localScale = Vector3.one * pulse;
                
                // The renderer is looked up every frame rather than cached.
                SpriteRenderer sr = auraVisual.GetComponent<SpriteRenderer>();
                // Alpha swings between 0.03 and 0.09 at a different frequency from the scale, so
                // size and brightness drift out of step.
                float alpha = 0.06f + Mathf.Sin(Time.time * 4f) * 0.03f;
                sr.color = new Color(1f, 0.85f, 0f, alpha);
            }
        }

        private void OnDestroy()
        {
            if (gun != null) gun.ShootPojectileAction -= OnShoot;
            if (auraVisual != null)
            {
                CardArtManager.DestroySprites(auraVisual);
                Destroy(auraVisual);
            }
        }

        /// <summary>
        /// Same 32-pixel soft disc as the GreenGreenGrassOfHome aura: alpha 1 at the centre,
        /// falling to 0 at the radius.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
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
