/*
 * Static helpers that stop a player or a bullet in place and later put back what they changed.
 * Each Freeze call returns a record of the saved values. The caller repeats the matching Hold call
 * while the freeze lasts, then passes the same record to the matching Unfreeze call to restore it.
 */
using UnityEngine;

namespace JojoCards
{
    public class FreezeUtility
    {
        public class FrozenPlayer
        {
            public Player player;
            public float savedAttackSpeed;
            public float savedBlockCd;
        }

        public class FrozenBullet
        {
            public GameObject bullet;
            public Rigidbody2D rb;
            public Vector2 savedVelocity;
            public float savedAngularVelocity;
            public float savedGravityScale;
        }

        public static FrozenPlayer FreezePlayer(Player target)
        {
            Gun gun = target.data.weaponHandler.gun;
            FrozenPlayer data = new FrozenPlayer { player = target };
            
            // A missing gun records 1 as the attack speed, and Unfreeze only writes the value back
            // when a gun exists.
            data.savedAttackSpeed = gun != null ? gun.attackSpeed : 1f;
            data.savedBlockCd = target.data.block.cooldown;

            if (gun != null)
                gun.attackSpeed = float.MaxValue;
            target.data.block.cooldown = float.MaxValue;

            // The stun lasts 1 second, so a longer freeze depends on HoldFrozenPlayer re-applying
            // it.
            ApplyStun(target, 1f);
            
            return data;
        }

        public static void HoldFrozenPlayer(FrozenPlayer data)
        {
            if (data.player == null || data.player.data.dead) return;
            ApplyStun(data.player, 1f);
        }

        public static void UnfreezePlayer(FrozenPlayer data)
        {
            // Restores the saved attack speed and block cooldown; it does not end any stun already
            // applied.
            if (data.player == null) return;
            Gun gun = data.player.data.weaponHandler.gun;
            if (gun != null)
                gun.attackSpeed = data.savedAttackSpeed;
            data.player.data.block.cooldown = data.savedBlockCd;
        }

        private static void ApplyStun(Player target, float duration)
        {
            StunHandler handler = target.GetComponent<StunHandler>();
            if (handler == null)
                handler = target.GetComponentInChildren<StunHandler>();
            if (handler != null)
            {
                // Exceptions from AddStun are swallowed, so a failed stun leaves only the attack
                // speed and block cooldown changes in place.
                try { handler.AddStun(duration); }
                catch { }
            }
        }

        public static FrozenBullet FreezeBullet(GameObject bulletObj)
        {
            Rigidbody2D rb = bulletObj.GetComponent<Rigidbody2D>();
            // Returns null for objects without a Rigidbody2D, so callers must check the result
            // before calling Hold or Unfreeze.
            if (rb == null) return null;

            FrozenBullet data = new FrozenBullet
            {
                bullet = bulletObj,
                rb = rb,
                savedVelocity = rb.velocity,
                savedAngularVelocity = rb.angularVelocity,
                savedGravityScale = rb.gravityScale
            };

            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0f;
            rb.gravityScale = 0f;
            rb.isKinematic = true;

            return data;
        }

        public static void HoldFrozenBullet(FrozenBullet data)
        {
            if (data.bullet == null || data.rb == null) return;
            // Forces kinematic mode and zero motion again in case other code changed them during
            // the freeze. The null checks skip a bullet whose object has been destroyed.
            if (!data.rb.isKinematic)
                data.rb.isKinematic = true;
            data.rb.velocity = Vector2.zero;
            data.rb.angularVelocity = 0f;
        }

        public static void UnfreezeBullet(FrozenBullet data)
        {
            if (data.bullet == null || data.rb == null) return;
            // Switches the body back to dynamic and restores gravity scale, velocity and spin from
            // the record.
            data.rb.isKinematic = false;
            data.rb.gravityScale = data.savedGravityScale;
            data.rb.velocity = data.savedVelocity;
            data.rb.angularVelocity = data.savedAngularVelocity;
        }
    }
}
