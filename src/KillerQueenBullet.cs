/*
 * Attached to each projectile the holder fires. When the projectile is destroyed, it marks the
 * nearest living player within 2 units through the owning effect's MarkPlayer, skipping anyone who
 * carries a KillerQueenEffect.
 */
using UnityEngine;

namespace JojoCards
{
    public class KillerQueenBullet : MonoBehaviour
    {
        public KillerQueenEffect owner;
        private bool hasMarked;

        private void OnDestroy()
        {
            if (hasMarked || owner == null) return;
            // Keeps the marking from running twice.
            hasMarked = true;

            float closestDist = 2f;
            Player closest = null;

            foreach (Player p in PlayerManager.instance.players)
            {
                // Skips every holder of the effect, not only the shooter.
                if (p.GetComponent<KillerQueenEffect>() != null) continue;
                if (p.data.dead) continue;

                float d = Vector2.Distance(p.transform.position, transform.position);
                if (d < closestDist)
                {
                    closestDist = d;
                    closest = p;
                }
            }

            if (closest != null)
            {
                owner.MarkPlayer(closest);
            }
        }
    }
}
