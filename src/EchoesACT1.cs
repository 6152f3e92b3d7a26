/*
 * Gives a player a card whose shots leave sound bombs behind and whose block reloads the gun.
 * Adding the card attaches EchoesEffect, which hooks the gun's projectile event and tags each
 * projectile with BombOnHit. When that projectile is destroyed, BombOnHit calls SpawnBomb at its
 * last position. SpawnBomb keeps at most three live bombs, dropping the oldest, and builds each
 * from generated circle sprites, a trigger collider and a BombBehavior that damages, pushes and
 * stuns the first other living player to touch it, or expires after eight seconds. Removing the
 * card destroys the effect, which unhooks both events and destroys its remaining bombs.
 */
using System;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    /// <summary>
    /// Card definition; the stats from GetStats are display text only, and the real numbers live in
    /// EchoesEffect and BombBehavior.
    /// </summary>
    public class EchoesACT1 : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy is allowed, so a player gets at most one EchoesEffect from this card,
            // and OnRemoveCard's single GetComponent lookup finds it.
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.EvilPurple;
        }

        /// <summary>
        /// Sets ammo to 3 rather than adding to it, and adds 0.5 to block cdAdd. It then attaches
        /// the effect that handles bombs and reloading.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            gun.ammo = 3;
            block.cdAdd += 0.5f;
            player.gameObject.AddComponent<EchoesEffect>();
        }

        /// <summary>
        /// Undoes OnAddCard's block cooldown change and destroys the effect, whose OnDestroy then
        /// unhooks its events and removes any bombs still on the field.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            block.cdAdd -= 0.5f;
            EchoesEffect effect = player.gameObject.GetComponent<EchoesEffect>();
            if (effect)
            {
                UnityEngine.Object.Destroy(effect);
            }
        }

        protected override string GetTitle() => "Echoes ACT1";
        protected override string GetDescription() => "Bullets place sound bombs. Step on them and BOOM! Block to reload.";
        protected override GameObject GetCardArt() => null;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        /// <summary>
        /// Display text only: "3 Max" mirrors EchoesEffect.MAX_BOMBS and "+0.5s" mirrors the cdAdd
        /// change, so edit both sides together.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Sound Bombs", amount = "3 Max", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Block", amount = "Reloads Ammo", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Explosion", amount = "Knockback + Stun", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Block Cooldown", amount = "+0.5s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    /// <summary>
    /// Per-player component that owns the bomb list; it must sit on the same GameObject as the
    /// Player, because Start finds the Player with GetComponent.
    /// </summary>
    public class EchoesEffect : MonoBehaviour
    {
        private Player player;
        private Gun gun;
        private Block block;
        
        public const int MAX_BOMBS = 3;
        public const float BOMB_LIFETIME = 8f;
        public const float BOMB_DAMAGE = 55f;
        /// <summary>
        /// Bombs in spawn order, oldest first. An entry becomes null once its bomb explodes or
        /// expires, and SpawnBomb prunes those entries before counting.
        /// </summary>
        private System.Collections.Generic.List<GameObject> activeBombs = new System.Collections.Generic.List<GameObject>();

        /// <summary>
        /// Caches the gun and block from the player's data and subscribes to both. OnDestroy
        /// unsubscribes the same handlers from these same references.
        /// </summary>
        void Start()
        {
            player = GetComponent<Player>();
            gun = player.data.weaponHandler.gun;
            block = player.data.block;

            gun.ShootPojectileAction += OnShoot;
            block.BlockAction += OnBlock;
        }

        /// <summary>
        /// Runs on every block, whatever the trigger type, and reloads by calling GunAmmo's
        /// ReloadAmmo by name through UnboundLib's InvokeMethod. Nothing happens if the gun has no
        /// GunAmmo child.
        /// </summary>
        void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            GunAmmo gunAmmo = gun.GetComponentInChildren<GunAmmo>();
            
            if (gunAmmo != null)
            {
                gunAmmo.InvokeMethod("ReloadAmmo");
            }
        }

        /// <summary>
        /// Each fired projectile gets a BombOnHit that points back at this effect; the bomb itself
        /// is spawned later, when that projectile is destroyed.
        /// </summary>
        void OnShoot(GameObject projectile)
        {
            var bombComponent = projectile.AddComponent<BombOnHit>();
            bombComponent.echoesEffect = this;
        }

        public void SpawnBomb(Vector3 position)
        {
            // Pruning first means only live bombs count toward the cap. With three bombs of which
            // one has exploded, the count drops to two and no older bomb is removed.
            activeBombs.RemoveAll(b => b == null);
            // With three live bombs, the fourth spawn destroys the oldest at index 0 and removes
            // it from the list at once, so the count stays at three.
            if (activeBombs.Count >= MAX_BOMBS)
            {
                UnityEngine.Object.Destroy(activeBombs[0]);
                activeBombs.RemoveAt(0);
            }

            GameObject bomb = new GameObject("EchoesBomb");
            bomb.transform.position = position;
            // The 32-pixel circle at 100 pixels per unit is 0.32 units wide, so at scale 1.2 the
            // core shows about 0.38 units; the glow children scale by 2 and 3 on top of this.
            bomb.transform.localScale = Vector3.one * 1.2f;

            SpriteRenderer sr = bomb.AddComponent<SpriteRenderer>();
            sr.sprite = CreateCircleSprite();
            sr.color = new Color(1f, 0f, 0f, 0.9f);
            // Sorting orders 9, 10 and 11 draw the outer glow behind the inner glow, and both
            // behind the red core.
            sr.sortingOrder = 11;

            GameObject glow = new GameObject("Glow");
            glow.transform.SetParent(bomb.transform);
            glow.transform.localPosition = Vector3.zero;
            glow.transform.localScale = Vector3.one * 2f;
            SpriteRenderer glowSr = glow.AddComponent<SpriteRenderer>();
            glowSr.sprite = CreateCircleSprite();
            glowSr.color = new Color(1f, 0.2f, 0f, 0.3f);
            glowSr.sortingOrder = 10;

            GameObject outerGlow = new GameObject("OuterGlow");
            outerGlow.transform.SetParent(bomb.transform);
            outerGlow.transform.localPosition = Vector3.zero;
            outerGlow.transform.localScale = Vector3.one * 3f;
            SpriteRenderer outerSr = outerGlow.AddComponent<SpriteRenderer>();
            outerSr.sprite = CreateCircleSprite();
            outerSr.color = new Color(1f, 0f, 0f, 0.15f);
            outerSr.sortingOrder = 9;

            // The trigger radius is in local units and Unity scales it by the transform, so 1.5 at
            // scale 1.2 covers about 1.8 world units, much wider than the drawn core.
            CircleCollider2D col = bomb.AddComponent<CircleCollider2D>();
            col.isTrigger = true;
            col.radius = 1.5f;

            // A kinematic Rigidbody2D holds the bomb in place while still letting trigger contacts
            // reach BombBehavior.
            Rigidbody2D rb = bomb.AddComponent<Rigidbody2D>();
            rb.isKinematic = true;

            // The owner is passed so BombBehavior can skip the player who placed the bomb and name
            // them as the damaging player.
            BombBehavior behavior = bomb.AddComponent<BombBehavior>();
            behavior.owner = player;
            behavior.damage = BOMB_DAMAGE;
            behavior.lifetime = BOMB_LIFETIME;
            activeBombs.Add(bomb);
        }

        /// <summary>
        /// Builds a new hard-edged 32 by 32 texture on each call. Pixels within 16 of the centre
        /// (16,16) are opaque white and the rest are clear, so corner pixel (0,0), about 22.6 away,
        /// is clear. Each bomb calls this three times.
        /// </summary>
        Sprite CreateCircleSprite()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size);
            
            float centerX = size / 2f;
            float centerY = size / 2f;
            float radius = size / 2f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(centerX, centerY));
                    if (dist <= radius)
                    {
                        tex.SetPixel(x, y, Color.white);
                    }
                    else
                    {
                        tex.SetPixel(x, y, Color.clear);
                    }
                }
            }
            
            // Apply uploads the SetPixel changes to the texture; the sprite would not show them
            // without it.
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// Unhooks both handlers, then destroys every bomb still alive, so removing the card clears
        /// its bombs from the field.
        /// </summary>
        void OnDestroy()
        {
            if (gun != null)
            {
                gun.ShootPojectileAction -= OnShoot;
            }
            if (block != null)
            {
                block.BlockAction -= OnBlock;
            }

            foreach (var bomb in activeBombs)
            {
                if (bomb != null) UnityEngine.Object.Destroy(bomb);
            }
            activeBombs.Clear();
        }
    }

    /// <summary>
    /// Asks its effect for a sound bomb where the projectile ended: once, and not when the effect
    /// is gone.
    /// </summary>
    public class BombOnHit : MonoBehaviour
    {
        /// <summary>
        /// Set by EchoesEffect.OnShoot right after this component is added to the projectile.
        /// </summary>
        public EchoesEffect echoesEffect;
        private bool hasSpawned;

        private void OnDestroy()
        {
            if (hasSpawned || echoesEffect == null) return;
            hasSpawned = true;
            // Uses the projectile's position at the moment it is destroyed, whatever caused the
            // destruction.
            echoesEffect.SpawnBomb(transform.position);
        }
    }

    /// <summary>
    /// Goes off on the first living player other than its owner to step into its trigger: damage,
    /// a push away from the bomb with some lift, and a stun. It is gone once lifetime has passed.
    /// </summary>
    public class BombBehavior : MonoBehaviour
    {
        public Player owner;
        public float damage;
        public float lifetime;
        private float timer;
        private bool hasExploded;
        /// <summary>
        /// Impulse strength applied along the normalized push direction, and stun length in
        /// seconds.
        /// </summary>
        private float knockback = 3000f;
        private float stunDuration = 1f;

        void Update()
        {
            // With lifetime 8, the bomb is destroyed on the first frame where the summed delta
            // time reaches 8 seconds.
            timer += Time.deltaTime;
            if (timer >= lifetime)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Runs on both expiry and explosion, since both paths end in Destroy.
        /// </summary>
        void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // Destroy only takes effect at the end of the frame, so a second overlap could arrive
            // first; this flag stops a second explosion.
            if (hasExploded) return;

            // The Player may be on the collider itself or on the root of its hierarchy, so both
            // places are checked.
            Player target = other.GetComponent<Player>();
            if (target == null)
            {
                target = other.transform.root.GetComponent<Player>();
            }
            if (target == null || target == owner || target.data.dead) return;
            hasExploded = true;

            // Damage is passed as a vector pointing straight up with a length equal to damage (55
            // by default), from the bomb's position, with the owner as the damaging player.
            target.data.healthHandler.CallTakeDamage(damage * Vector2.up, transform.position, null, owner, true);

            // Direction away from the bomb plus a fixed lift. A target directly to the right gives
            // (1,0)+(0,0.5)=(1,0.5), normalized to about (0.89,0.45), for an impulse of about
            // (2683,1342). A target directly below gives (0,-0.5), a straight downward push. A
            // target exactly on the bomb gets a straight upward push.
            Vector2 push = ((Vector2)(target.transform.position - transform.position)).normalized + Vector2.up * 0.5f;
            target.data.healthHandler.CallTakeForce(push.normalized * knockback, ForceMode2D.Impulse, false, true);

            // StunHandler is looked up on the player, then on its children; if neither has one,
            // the target takes damage and force without a stun.
            StunHandler stun = target.GetComponent<StunHandler>();
            if (stun == null)
            {
                stun = target.GetComponentInChildren<StunHandler>();
            }
            if (stun != null)
            {
                stun.AddStun(stunDuration);
            }

            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
