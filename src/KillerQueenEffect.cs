/*
 * Implements the mark-and-detonate ability for the player it sits on. Start subscribes OnShoot to
 * the gun's projectile event, which tags every bullet with a KillerQueenBullet, and subscribes
 * OnBlock to the block event. When a bullet is destroyed it calls MarkPlayer, which keeps one mark
 * at a time and parents a KillerQueenMarkVisual to the target. Blocking while a living player is
 * marked runs Detonate, which damages and knocks back every other player within 6 units, spawns an
 * explosion visual and clears the mark.
 */
using UnityEngine;

namespace JojoCards
{
    public class KillerQueenEffect : MonoBehaviour
    {
        private Player player;
        private Gun gun;
        private Block block;
        /// <summary>
        /// Only one player is marked at a time; a new mark replaces the old one.
        /// </summary>
        private Player markedPlayer;
        private GameObject markVisual;
        private float detonationDamage = 150f;
        private float detonationRadius = 6f;
        private float detonationKnockback = 10000f;

        private void Start()
        {
            player = GetComponent<Player>();
            gun = player.data.weaponHandler.gun;
            block = player.data.block;

            gun.ShootPojectileAction += OnShoot;
            block.BlockAction += OnBlock;
        }

        private void OnShoot(GameObject projectile)
        {
            KillerQueenBullet bullet = projectile.AddComponent<KillerQueenBullet>();
            bullet.owner = this;
        }

        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            if (markedPlayer != null && !markedPlayer.data.dead)
            {
                Detonate();
            }
        }

        public void MarkPlayer(Player target)
        {
            if (target == player) return;
            // Marking the same player again keeps the existing visual instead of rebuilding it.
            if (target == markedPlayer) return;

            ClearMark();

            markedPlayer = target;
            markVisual = new GameObject("KQMark");
            markVisual.transform.SetParent(target.transform);
            markVisual.transform.localPosition = Vector3.zero;

            markVisual.AddComponent<KillerQueenMarkVisual>();
        }

        private void ClearMark()
        {
            if (markVisual != null)
            {
                Object.Destroy(markVisual);
                markVisual = null;
            }
            markedPlayer = null;
        }

        private void Detonate()
        {
            Vector3 detonationPos = markedPlayer.transform.position;

            foreach (Player p in PlayerManager.instance.players)
            {
                // Hits every other player in range, including the marked one. At distance 0 that
                // player takes the full 150 damage but only the upward push, because its direction
                // normalizes to zero.
                if (p == player) continue;

                float dist = Vector2.Distance(p.transform.position, detonationPos);
                if (dist > detonationRadius) continue;

                // Falls off linearly with distance. At 3 units the multiplier is 0.5, giving 75
                // damage and a force of 5000 along dir plus 2500 upward; at 6 units everything is
                // zero.
                float distanceMult = 1f - (dist / detonationRadius);
                Vector2 dir = (p.transform.position - detonationPos).normalized;
                Vector2 upwardBias = Vector2.up * detonationKnockback * distanceMult * 0.5f;
                Vector2 combinedForce = dir * detonationKnockback * distanceMult + upwardBias;

                // Damage is passed as a vector pointing up whose length is the amount.
                p.data.healthHandler.CallTakeDamage(detonationDamage * distanceMult * Vector2.up, detonationPos);
                p.data.healthHandler.CallTakeForce(combinedForce, ForceMode2D.Impulse, false);
            }

            SpawnDetonationVisual(detonationPos);
            ClearMark();
        }

        private void SpawnDetonationVisual(Vector3 position)
        {
            GameObject explosion = new GameObject("KQExplosion");
            explosion.transform.position = position;

            explosion.AddComponent<KillerQueenExplosionVisual>();
        }

        private void Update()
        {
            // A mark on a dead player is dropped, so blocking afterwards does nothing.
            if (markedPlayer != null && markedPlayer.data.dead)
            {
                ClearMark();
            }
        }

        private void OnDestroy()
        {
            if (gun != null)
            {
                gun.ShootPojectileAction -= OnShoot;
            }
            if (block != null)
            {
                block.BlockAction -= OnBlock;
            }
            // Unsubscribes, so the gun and block no longer call into this destroyed component.
            ClearMark();
        }
    }
}
