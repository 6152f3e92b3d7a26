/*
 * Hooks the owner's gun so each fired projectile gets a HamonBubbleBullet with a 50-point bonus.
 * Two frames later the projectile also gets a bubble look: 2.2 times the scale and a blue tint on
 * its sprites, particles and trails. Start subscribes to ShootPojectileAction and OnDestroy
 * unsubscribes, so the effect lasts exactly as long as the component.
 */
using UnityEngine;
using UnboundLib;

namespace JojoCards
{
    public class HamonBubblesEffect : MonoBehaviour
    {
        private Player player;
        private Gun gun;

        private void Start()
        {
            player = GetComponent<Player>();
            // Requires the Player component and its weapon handler to be present on this object
            // when Start runs.
            gun = player.data.weaponHandler.gun;
            gun.ShootPojectileAction += OnShoot;
        }

        private void OnShoot(GameObject projectile)
        {
            HamonBubbleBullet hamonBullet = projectile.AddComponent<HamonBubbleBullet>();
            hamonBullet.owner = player;
            // Fixed at 50 here, the same amount HamonEffect uses.
            hamonBullet.bonusDamage = 50f;

            // The visual changes are delayed two frames; if the projectile has been destroyed by
            // then, the callback returns without touching it.
            Unbound.Instance.ExecuteAfterFrames(2, () =>
            {
                if (projectile == null) return;
                
                // Scales the transform, and with it the colliders, so the bubble's visuals and
                // hit area both grow.
                ScaleAll(projectile.transform, 2.2f);
                
                foreach (SpriteRenderer sr in projectile.GetComponentsInChildren<SpriteRenderer>())
                {
                    sr.color = new Color(0.2f, 0.5f, 1f, 0.8f);
                }
                
                foreach (ParticleSystem ps in projectile.GetComponentsInChildren<ParticleSystem>())
                {
                    var main = ps.main;
                    main.startColor = new Color(0.2f, 0.5f, 1f, 0.6f);
                    // Particle size and trail width are multiplied by the same 2.2 as the
                    // transform.
                    main.startSizeMultiplier *= 2.2f;
                }

                foreach (TrailRenderer trail in projectile.GetComponentsInChildren<TrailRenderer>())
                {
                    trail.startColor = new Color(0.2f, 0.5f, 1f, 0.6f);
                    trail.endColor = new Color(0.2f, 0.5f, 1f, 0f);
                    trail.widthMultiplier *= 2.2f;
                }
            });
        }

        /// <summary>
        /// Multiplies the transform scale. The circle and box colliders beneath it take that scale
        /// already, so their own sizes stay.
        /// </summary>
        private void ScaleAll(Transform t, float multiplier)
        {
            t.localScale *= multiplier;
        }

        private void OnDestroy()
        {
            // Unsubscribing stops later shots from calling OnShoot on a destroyed component.
            if (gun != null) gun.ShootPojectileAction -= OnShoot;
        }
    }
}
