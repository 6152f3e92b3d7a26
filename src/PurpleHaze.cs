/*
 * Implements a card that adds three seconds to block cooldown and makes each block drop a poison
 * smoke cloud at the blocker's position. The card attaches a per-player component that listens to
 * the block event and spawns a cloud object. The cloud grows over half a second and lasts five
 * seconds. It tracks which living players are within its radius. A player is poisoned on leaving
 * the cloud, and everyone still inside is poisoned when it expires, the owner included. Poison is
 * a component on the target that deals damage in ticks for four seconds and removes its aura and
 * drip visuals when time runs out or the target dies.
 */
using System.Collections.Generic;
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    // ============================================================
    //  PURPLE HAZE
    //  Block to release a poisonous smoke cloud
    // ============================================================
    public class PurpleHaze : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // One copy per player keeps the cooldown bonus and the single PurpleHazeEffect from
            // being added twice.
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.EvilPurple;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Must mirror the subtraction in OnRemoveCard, or removing the card would leave the
            // cooldown changed.
            block.cdAdd += 3f;
            // The component subscribes to the block event in its own Start, so clouds only begin
            // spawning from the next frame on.
            player.gameObject.AddComponent<PurpleHazeEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            block.cdAdd -= 3f;
            PurpleHazeEffect effect = player.gameObject.GetComponent<PurpleHazeEffect>();
            // Destroying the component runs its OnDestroy, which unsubscribes from the block event
            // so no more clouds spawn.
            if (effect) UnityEngine.Object.Destroy(effect);
        }

        protected override string GetTitle() => "Purple Haze";
        protected override string GetDescription() => "Block to release a poisonous smoke cloud. Damages everyone inside it, including you.";
        /// <summary>
        /// Null art leaves the card without an art object.
        /// </summary>
        protected override GameObject GetCardArt() => null;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Block", amount = "Smoke Cloud" },
                new CardInfoStat { positive = false, stat = "Damages", amount = "Everyone Inside" },
                new CardInfoStat { positive = false, stat = "Block Cooldown", amount = "+3s" }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    /// <summary>
    /// Bridge between the player's Block and the cloud: it lives on the player object and turns
    /// every block trigger into one new cloud.
    /// </summary>
    public class PurpleHazeEffect : MonoBehaviour
    {
        private Player player;
        private Block block;

        void Start()
        {
            player = GetComponent<Player>();
            // The Block is cached so OnDestroy can unsubscribe even after the lookup path is gone.
            block = player.data.block;
            block.BlockAction += OnBlock;
        }

        /// <summary>
        /// The trigger type is ignored, so every kind of block trigger spawns a cloud, and rapid
        /// blocks can leave several overlapping clouds.
        /// </summary>
        void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // The cloud is a standalone object, not a child of the player, so it stays where the
            // block happened while the player moves.
            GameObject cloudGO = new GameObject("PurpleHazeCloud");
            cloudGO.transform.position = player.transform.position;
            PurpleHazeCloud cloud = cloudGO.AddComponent<PurpleHazeCloud>();
            // Owner is stored but not used to exclude anyone; the cloud's checks loop over every
            // player.
            cloud.owner = player;
        }

        void OnDestroy()
        {
            if (block != null) block.BlockAction -= OnBlock;
        }
    }

    public class PurpleHazeCloud : MonoBehaviour
    {
        public Player owner;
        /// <summary>
        /// Seconds from spawn to self-destruction; the fade starts 1.5 seconds before this.
        /// </summary>
        private float lifetime = 5f;
        private float timer = 0f;
        /// <summary>
        /// Radius at full scale, in world units; the live damage radius is this times the current
        /// scale.
        /// </summary>
        private float radius = 3.5f;
        private List<SpriteRenderer> puffs = new List<SpriteRenderer>();
        /// <summary>
        /// Players seen inside on an earlier frame; only the inside-to-outside transition, or
        /// expiry, triggers poison.
        /// </summary>
        private HashSet<Player> playersInside = new HashSet<Player>();

        void Start()
        {
            CreateSmokeVisual();
        }

        void CreateSmokeVisual()
        {
            // Puffs go within 75% of the radius, so the visible smoke sits slightly inside the
            // damage edge.
            int numPuffs = 14;
            for (int i = 0; i < numPuffs; i++)
            {
                GameObject puff = new GameObject("Puff" + i);
                puff.transform.SetParent(transform);

                float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                float dist = UnityEngine.Random.Range(0f, radius * 0.75f);
                puff.transform.localPosition = new Vector3(Mathf.Cos(angle) * dist, Mathf.Sin(angle) * dist, 0f);

                // Scale is randomized between 1.3 and 2.8. With 100 pixels per unit, each 32-pixel
                // blob spans about 0.42 to 0.9 units.
                float scale = UnityEngine.Random.Range(1.3f, 2.8f);
                puff.transform.localScale = Vector3.one * scale;

                SpriteRenderer sr = puff.AddComponent<SpriteRenderer>();
                // A new texture is generated for every puff, so each puff owns its own sprite and
                // texture.
                sr.sprite = CreateBlobSprite();

                // Deep violet/purple smoke
                float purple = UnityEngine.Random.Range(0.35f, 0.65f);
                // Red and blue follow one random value. For example, purple 0.5 gives about (0.45,
                // 0.05, 0.575).
                sr.color = new Color(purple * 0.9f, 0.05f, purple * 1.15f, 0.3f);
                // Orders run from -10 to 3, so later puffs draw over earlier ones and all of them
                // stay under the bubbles at 10.
                sr.sortingOrder = -10 + i;

                puff.AddComponent<SmokePuffDrift>().driftSpeed = UnityEngine.Random.Range(0.15f, 0.4f);
                puffs.Add(sr);
            }

            // Toxic bubbles rising inside
            for (int j = 0; j < 5; j++)
            {
                GameObject bubble = new GameObject("Bubble" + j);
                bubble.transform.SetParent(transform);
                bubble.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.15f, 0.3f);

                SpriteRenderer sr = bubble.AddComponent<SpriteRenderer>();
                sr.sprite = CreateCircleSprite();
                sr.color = new Color(0.8f, 0.3f, 1f, 0.5f);
                sr.sortingOrder = 10;

                // Passing the radius lets each bubble choose a start point within 60% of the
                // cloud.
                bubble.AddComponent<ToxicBubble>().radius = radius;
            }
        }

        void Update()
        {
            timer += Time.deltaTime;

            // Expand effect
            float expand = Mathf.Clamp01(timer / 0.5f);
            transform.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, expand);

            // Fade out near the end
            foreach (SpriteRenderer sr in puffs)
            {
                if (sr != null)
                {
                    // Alpha wobbles around 0.3 by ±0.05. The phase uses each puff's local x, so
                    // puffs pulse out of step, and drift shifts that phase slowly.
                    float alpha = 0.3f + Mathf.Sin(timer * 1.5f + sr.transform.localPosition.x) * 0.05f;
                    if (timer >= lifetime - 1.5f)
                    {
                        // The fade runs linearly from 1 to 0 over the last 1.5 seconds. At timer
                        // 4.25, (5 − 4.25) / 1.5 gives a factor of 0.5.
                        float fade = Mathf.Clamp01((lifetime - timer) / 1.5f);
                        alpha *= fade;
                    }
                    Color c = sr.color;
                    c.a = alpha;
                    sr.color = c;
                }
            }

            // Poison players leaving the cloud
            float currentRadius = radius * transform.localScale.x;
            foreach (Player p in PlayerManager.instance.players)
            {
                // Dead players are skipped entirely, so a player who dies inside stays in the set
                // until expiry, where ApplyPoison ignores them.
                if (p.data.dead) continue;
                // Distance is measured in 2D from the cloud centre to the player's position, with
                // the edge counting as inside.
                bool inside = Vector2.Distance(transform.position, p.transform.position) <= currentRadius;
                if (inside && !playersInside.Contains(p))
                {
                    playersInside.Add(p);
                }
                else if (!inside && playersInside.Contains(p))
                {
                    playersInside.Remove(p);
                    // Poison starts on exit, not while inside. A player who re-enters and leaves
                    // again gets a fresh poison that replaces the running one.
                    ApplyPoison(p);
                }
            }

            if (timer >= lifetime)
            {
                // On expiry, everyone still tracked as inside is poisoned once before the cloud is
                // removed.
                foreach (Player p in playersInside)
                {
                    ApplyPoison(p);
                }
                // Destroying the cloud also destroys its child puffs and bubbles.
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            // The cloud's root object is passed to CardArtManager when it is destroyed.
            CardArtManager.DestroySprites(gameObject);
        }

        void ApplyPoison(Player target)
        {
                if (target.data.dead) return;
            PurpleHazePoison existing = target.GetComponent<PurpleHazePoison>();
            // Poison is replaced, not stacked. A new exposure restarts the four-second duration
            // instead of adding damage.
            if (existing != null) UnityEngine.Object.Destroy(existing);
            // Init runs before the new component's Start, which is what stops Start from fetching
            // the player a second time.
            target.gameObject.AddComponent<PurpleHazePoison>().Init(target);
        }

        Sprite CreateCircleSprite()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size);
            float c = size / 2f;
            float r = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(c, c));
                    // Alpha falls linearly from the centre. A pixel 8 units from centre (16, 16)
                    // gets 1 − 8/16 = 0.5, and pixels beyond 16 are clear.
                    tex.SetPixel(x, y, dist <= r ? new Color(1f, 1f, 1f, 1f - dist / r) : Color.clear);
                }
            }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        Sprite CreateBlobSprite()
        {
            // Smoky blob with irregular edges
            int size = 32;
            Texture2D tex = new Texture2D(size, size);
            float c = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Coordinates are normalized so the texture edge midpoints sit at distance 1.
                    float dx = (x - c) / c;
                    float dy = (y - c) / c;
                    float angle = Mathf.Atan2(dy, dx);
                    // Five lobes push the edge in and out by up to 0.15, which gives the irregular
                    // outline.
                    float wobble = Mathf.Sin(angle * 5f) * 0.15f;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy) - wobble;
                    // The centre pixel gets alpha 1, scaled to 0.8 below. A corner at distance
                    // about 1.41 clamps to 0.
                    float alpha = Mathf.Clamp01(1f - dist);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha * 0.8f));
                }
            }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    public class SmokePuffDrift : MonoBehaviour
    {
        public float driftSpeed = 0.3f;
        private float timer = 0f;
        private Vector3 driftDir;

        void Start()
        {
            // Starting from a random timer value varies the start point between puffs.
            timer = UnityEngine.Random.Range(0f, 10f);
            driftDir = new Vector3(
                UnityEngine.Random.Range(-1f, 1f),
                UnityEngine.Random.Range(-1f, 1f),
                0f
            ).normalized;
        }

        void Update()
        {
            timer += Time.deltaTime;
            // Each puff moves in a straight line in local space, so it drifts outward for the
            // whole five-second life of the cloud.
            transform.localPosition += driftDir * driftSpeed * Time.deltaTime;
            transform.Rotate(0f, 0f, driftSpeed * 8f * Time.deltaTime);
        }
    }

    public class ToxicBubble : MonoBehaviour
    {
        public float radius = 3.5f;
        private float timer = 0f;
        private float riseSpeed;
        private Vector3 basePos;

        void Start()
        {
            // Random start offsets keep the five bubbles from rising in sync.
            timer = UnityEngine.Random.Range(0f, 3f);
            riseSpeed = UnityEngine.Random.Range(0.4f, 0.8f);
            float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            float dist = UnityEngine.Random.Range(0f, radius * 0.6f);
            // The 0.5 downward shift starts bubbles lower, so their rise stays mostly within the
            // cloud.
            basePos = new Vector3(Mathf.Cos(angle) * dist, Mathf.Sin(angle) * dist - 0.5f, 0f);
            transform.localPosition = basePos;
        }

        void Update()
        {
            timer += Time.deltaTime;
            // Bubbles loop every 2.5 seconds. With riseSpeed 0.6, a bubble climbs up to 1.5 units
            // and then snaps back to its base.
            float cycle = timer % 2.5f;
            transform.localPosition = basePos + Vector3.up * (cycle * riseSpeed);

            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                // Alpha fades from 0.5 to 0 across each loop; halfway, at cycle 1.25, it is 0.25.
                float alpha = 0.5f * (1f - cycle / 2.5f);
                sr.color = new Color(0.8f, 0.3f, 1f, Mathf.Max(0f, alpha));
            }
        }
    }

    public class PurpleHazePoison : MonoBehaviour
    {
        private float duration = 4f;
        /// <summary>
        /// Ten 0.4-second intervals fit in the four-second duration, for up to about 30 damage.
        /// Resetting to zero drops leftover frame time, so frame timing can yield fewer ticks.
        /// </summary>
        private float tickInterval = 0.4f;
        private float damagePerTick = 3f;

        private Player player;
        private float timer = 0f;
        private float tickTimer = 0f;
        private GameObject poisonAura;
        private SpriteRenderer auraSr;
        private bool initialized = false;
        /// <summary>
        /// Lets CleanUp run once even though Update calls it and the Destroy that follows triggers
        /// OnDestroy, which calls it again.
        /// </summary>
        private bool cleaned = false;

        public void Init(Player target)
        {
            player = target;
            initialized = true;
            CreateVisual();
        }

        void Start()
        {
            // Fallback for a component added without Init: it takes the Player on the same object.
            if (!initialized)
            {
                player = GetComponent<Player>();
                initialized = true;
                CreateVisual();
            }
        }

        void CreateVisual()
        {
            poisonAura = new GameObject("PurpleHazePoisonAura");
            // The aura and drips are parented to the player so they follow movement; they are
            // separate objects and are not destroyed with this component.
            poisonAura.transform.SetParent(player.transform);
            poisonAura.transform.localPosition = Vector3.zero;
            poisonAura.transform.localScale = Vector3.one * 1.8f;

            auraSr = poisonAura.AddComponent<SpriteRenderer>();
            auraSr.sprite = CreateCircleSprite();
            auraSr.color = new Color(0.7f, 0.1f, 0.9f, 0.15f);
            auraSr.sortingOrder = -1;

            // Purple drip particles
            GameObject dripsRoot = new GameObject("PurpleHazeDrips");
            dripsRoot.transform.SetParent(player.transform);
            dripsRoot.transform.localPosition = Vector3.zero;

            for (int i = 0; i < 4; i++)
            {
                GameObject drip = new GameObject("Drip" + i);
                drip.transform.SetParent(dripsRoot.transform);

                SpriteRenderer sr = drip.AddComponent<SpriteRenderer>();
                sr.sprite = CreateCircleSprite();
                sr.color = new Color(0.75f, 0.15f, 0.95f, 0.6f);
                // Drips draw at 201, above the aura at -1.
                sr.sortingOrder = 201;

                drip.transform.localScale = Vector3.one * 0.15f;
                // Offsets of 0, 0.7, 1.4 and 2.1 stagger the drips' starting heights.
                drip.AddComponent<PurpleHazeDrip>().offset = i * 0.7f;
            }
        }

        void Update()
        {
            // A dead or missing target ends the poison early, with no further ticks.
            if (player == null || player.data.dead)
            {
                CleanUp();
                UnityEngine.Object.Destroy(this);
                return;
            }

            timer += Time.deltaTime;
            tickTimer += Time.deltaTime;

            // Pulse the aura
            if (auraSr != null)
            {
                // The aura scale pulses between 1.5 and 2.1, and its alpha between 0.09 and 0.21,
                // at different speeds.
                float pulse = 1.8f + Mathf.Sin(timer * 4f) * 0.3f;
                poisonAura.transform.localScale = Vector3.one * pulse;
                float alpha = 0.15f + Mathf.Sin(timer * 5f) * 0.06f;
                auraSr.color = new Color(0.7f, 0.1f, 0.9f, alpha);
            }

            if (tickTimer >= tickInterval)
            {
                // Resetting to zero instead of subtracting the interval means long frames never
                // produce a burst of catch-up ticks.
                tickTimer = 0f;
                if (!player.data.dead)
                {
                    // Damage is passed as a vector whose length, 3, is the damage amount. The
                    // target's own health handler applies it at the target's position.
                    player.data.healthHandler.CallTakeDamage(damagePerTick * Vector2.up, player.transform.position, null, null, true, HealthHandler.DamageSource.Normal);
                }
            }

            if (timer >= duration)
            {
                CleanUp();
                UnityEngine.Object.Destroy(this);
            }
        }

        void CleanUp()
        {
            if (cleaned) return;
            cleaned = true;
            if (poisonAura != null)
            {
                CardArtManager.DestroySprites(poisonAura);
                // Besides destroying the aura, CleanUp also hands it to CardArtManager.
                UnityEngine.Object.Destroy(poisonAura);
            }
            if (player != null)
            {
                // The drip root is found by name among the player's children, which is why
                // CreateVisual must keep the name "PurpleHazeDrips".
                Transform drips = player.transform.Find("PurpleHazeDrips");
                if (drips != null) UnityEngine.Object.Destroy(drips.gameObject);
            }
        }

        void OnDestroy()
        {
            CleanUp();
        }

        /// <summary>
        /// The same radial falloff as the cloud's circle sprite, with a fresh texture built on each
        /// call.
        /// </summary>
        Sprite CreateCircleSprite()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size);
            float c = size / 2f;
            float r = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(c, c));
                    if (dist <= r)
                    {
                        float alpha = 1f - dist / r;
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                    }
                    else tex.SetPixel(x, y, Color.clear);
                }
            }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    public class PurpleHazeDrip : MonoBehaviour
    {
        public float offset = 0f;
        private float speed = 1.5f;
        private float timer = 0f;
        private float resetHeight = 1.2f;

        void Start()
        {
            timer = offset;
            float x = UnityEngine.Random.Range(-0.3f, 0.3f);
            // Start height is 1.2 minus the offset. Offset 1.4 places a drip at y = −0.2, partway
            // down its fall.
            transform.localPosition = new Vector3(x, resetHeight - offset, 0f);
        }

        void Update()
        {
            timer += Time.deltaTime;

            // Drips fall 1.5 units per second, so a full 2.2-unit drop from 1.2 to −1 takes about
            // 1.47 seconds.
            transform.localPosition += Vector3.down * speed * Time.deltaTime;
            if (transform.localPosition.y < -1f)
            {
                float x = UnityEngine.Random.Range(-0.3f, 0.3f);
                transform.localPosition = new Vector3(x, resetHeight, 0f);
            }

            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                // Alpha falls linearly from 0.6 at the top to 0 at the bottom. At y = 0.1,
                // InverseLerp gives 0.5 and alpha is 0.3.
                float alpha = Mathf.Lerp(0.6f, 0f, Mathf.InverseLerp(resetHeight, -1f, transform.localPosition.y));
                sr.color = new Color(0.75f, 0.15f, 0.95f, alpha);
            }
        }

        void OnDestroy()
        {
            // When a drip is destroyed with its root, its own object is handed to CardArtManager.
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
