/*
 * Reports where a Hierophant Green projectile ended to its HierophantGreenEffect when the
 * projectile is destroyed, preferring a point on a nearby collider that is neither a trigger nor
 * part of a player.
 */
using UnityEngine;

namespace JojoCards
{
    public class HierophantBullet : MonoBehaviour
    {
        public HierophantGreenEffect effect;
        private bool hasRegistered = false;

        private void OnDestroy()
        {
            if (hasRegistered || effect == null) return;
            hasRegistered = true;

            Vector3 hitPoint = transform.position;
            bool foundWall = false;

            // A zero direction makes this an overlap check that returns the colliders within 1
            // unit of the bullet.
            RaycastHit2D[] hits = Physics2D.CircleCastAll(transform.position, 1f, Vector2.zero);
            
            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider == null || hit.collider.isTrigger) continue;
                
                bool isPlayer = false;
                foreach (Player player in PlayerManager.instance.players)
                {
                    // A collider whose root is a player, or which is the player object itself, is
                    // not treated as a wall.
                    if (hit.collider.transform.root == player.transform || hit.collider.gameObject == player.gameObject)
                    {
                        isPlayer = true;
                        break;
                    }
                }
                
                if (!isPlayer)
                {
                    // A zero hit point falls back to the bullet's own position.
                    hitPoint = hit.point != Vector2.zero ? (Vector3)hit.point : transform.position;
                    foundWall = true;
                    break;
                }
            }
            
            // A point is registered even when no wall is found, using the bullet's position, so
            // each destroyed bullet with a live effect counts toward a pair.
            effect.RegisterHitPoint(foundWall ? hitPoint : transform.position);
        }
    }
}
