/*
 * A homing projectile that chases the nearest living player other than its owner for up to four
 * seconds, drawn from textures built at runtime as a head with eyes and tongue plus a tapering
 * striped body. Each frame it steers, wiggles, moves, probes ahead for walls once a short grace
 * period has passed, and trails its body along a history of head positions. On contact it deals
 * damage and knockback, spawns a SnakeHitVisual spark burst and attaches a SnakePoisonEffect,
 * which ticks damage and hangs an aura and PoisonDrip children on the victim. Generated sprites
 * and textures are released through CardArtManager.DestroySprites as their objects are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JojoCards
{
    // =========================================================
    // GOLD SNAKE
    // =========================================================

    public class GoldSnake : MonoBehaviour
    {
        /// <summary>
        /// Both targeting and hit detection skip this player.
        /// </summary>
        public Player owner;
        /// <summary>
        /// Heading used for homing, the wall raycast, head rotation and knockback; the wiggle is
        /// added on top without being written back. A zero value becomes right in Start.
        /// </summary>
        public Vector2 direction;

        /// <summary>
        /// World units per second along the wiggled heading.
        /// </summary>
        private float speed = 18f;
        /// <summary>
        /// Scales the per-frame lerp toward the target: at 60 fps, 5 × 0.0167 ≈ 0.083, so the
        /// heading moves about 8% of the way toward the target each frame.
        /// </summary>
        private float turnSpeed = 5f;
        private float lifetime = 4f;
        private float timer = 0f;
        /// <summary>
        /// Set on the first hit; Update destroys the snake at the start of the following frame.
        /// </summary>
        private bool hasHit = false;

        // Body
        private List<SpriteRenderer> bodyParts = new List<SpriteRenderer>();
        /// <summary>
        /// Newest-first history of head positions, one entry per frame, capped at bodyLength × 5 =
        /// 70 entries; segment i reads entry i × 4.
        /// </summary>
        private List<Vector3> bodyPositions = new List<Vector3>();
        /// <summary>
        /// Counts the head as segment 0, so there are 13 body segments.
        /// </summary>
        private int bodyLength = 14;

        // Grace period — don't wall-destroy for first 0.3 seconds
        // so the snake always gets a chance at the player
        private float gracePeriod = 0.3f;
        /// <summary>
        /// Accumulates the same way as timer; the wall check runs only once it exceeds gracePeriod.
        /// </summary>
        private float graceTimer = 0f;

        // Wiggle
        private float wiggleTimer = 0f;
        /// <summary>
        /// Kept so Update can move the tongue back and forth.
        /// </summary>
        private SpriteRenderer tongue;

        /// <summary>
        /// Builds all 14 segments as children at the snake's own position, each with its own
        /// freshly generated sprite.
        /// </summary>
        void Start()
        {
            for (int i = 0; i < bodyLength; i++)
            {
                GameObject part = new GameObject("SnakePart" + i);
                part.transform.SetParent(transform);
                part.transform.localPosition = Vector3.zero;

                SpriteRenderer sr = part.AddComponent<SpriteRenderer>();
                // Head draws at 200 and each later segment one lower, down to 187 for the tail, so
                // nearer segments overlap farther ones; eyes and tongue use 210 to sit above the
                // head.
                sr.sortingOrder = 200 - i;

                if (i == 0)
                {
                    // HEAD
                    sr.sprite = CreateSnakeHeadSprite();
                    // The head is enlarged beyond the body segments, which start at about 0.95.
                    part.transform.localScale = Vector3.one * 1.2f;
                    sr.color = new Color(0.1f, 0.55f, 0.1f, 1f);

                    // Eyes
                    GameObject eyeL = new GameObject("EyeL");
                    eyeL.transform.SetParent(part.transform);
                    // The eyes are mirrored at local y ±0.18 on the +x side, which Update turns to
                    // face the heading, so they sit toward the front of the head.
                    eyeL.transform.localPosition = new Vector3(0.12f, 0.18f, 0f);
                    eyeL.transform.localScale = Vector3.one * 0.2f;
                    SpriteRenderer eyeLSr = eyeL.AddComponent<SpriteRenderer>();
                    eyeLSr.sprite = CreateDotSprite();
                    eyeLSr.color = new Color(1f, 0.9f, 0f, 1f);
                    eyeLSr.sortingOrder = 210;

                    GameObject eyeR = new GameObject("EyeR");
                    eyeR.transform.SetParent(part.transform);
                    // Mirror of the left eye across the head's local x axis.
                    eyeR.transform.localPosition = new Vector3(0.12f, -0.18f, 0f);
                    eyeR.transform.localScale = Vector3.one * 0.2f;
                    SpriteRenderer eyeRSr = eyeR.AddComponent<SpriteRenderer>();
                    eyeRSr.sprite = CreateDotSprite();
                    eyeRSr.color = new Color(1f, 0.9f, 0f, 1f);
                    eyeRSr.sortingOrder = 210;

                    // Tongue
                    GameObject tongueObj = new GameObject("Tongue");
                    tongueObj.transform.SetParent(part.transform);
                    // Starting tongue position at the front of the head; Update overwrites its
                    // local x every frame.
                    tongueObj.transform.localPosition = new Vector3(0.35f, 0f, 0f);
                    tongueObj.transform.localScale = new Vector3(0.35f, 0.08f, 1f);
                    tongue = tongueObj.AddComponent<SpriteRenderer>();
                    tongue.sprite = CreateDotSprite();
                    tongue.color = new Color(0.8f, 0.1f, 0.1f, 1f);
                    tongue.sortingOrder = 210;
                }
                else
                {
                    // BODY
                    sr.sprite = CreateSnakeBodySprite();

                    // Body shrinks toward the tail
                    float progress = (float)i / bodyLength;
                    // Example: segment 1 has progress 1/14 ≈ 0.071 and scale ≈ 0.95; segment 13
                    // has progress ≈ 0.929 and scale 1 − 0.65 × 0.929 ≈ 0.40.
                    float sizeMult = Mathf.Lerp(1.0f, 0.35f, progress);
                    part.transform.localScale = Vector3.one * sizeMult;

                    // Alternate stripes — gold and dark green
                    if (i % 2 == 0)
                    {
                        // GOLD STRIPE SEGMENT
                        float goldness = Mathf.Lerp(0.9f, 0.5f, progress);
                        // Segment 2: progress ≈ 0.143 gives goldness ≈ 0.84 and colour (0.84,
                        // 0.67, 0.05); later gold stripes darken toward 0.5.
                        sr.color = new Color(goldness, goldness * 0.8f, 0.05f, 1f);
                    }
                    else
                    {
                        // DARK GREEN SEGMENT
                        float greenness = Mathf.Lerp(0.5f, 0.3f, progress);
                        // Green falls from 0.5 toward 0.3 along the body, matching the darkening
                        // of the gold stripes.
                        sr.color = new Color(0.05f, greenness, 0.05f, 1f);
                    }
                }

                // bodyParts[0] is the head; Update rotates it and positions the others.
                bodyParts.Add(sr);
                // Seeds the history with 14 copies of the spawn point. A segment whose index i × 4
                // is still past the end keeps its zero local position and rides on the head until
                // enough frames are recorded.
                bodyPositions.Add(transform.position);
            }

            // Fallback heading, so a snake spawned without a direction still travels before homing
            // has a target.
            if (direction == Vector2.zero)
                direction = Vector2.right;
        }

        /// <summary>
        /// Order per frame: expiry, homing, wiggle and move, wall probe, head and tongue animation,
        /// body trail, then hit detection.
        /// </summary>
        void Update()
        {
            timer += Time.deltaTime;
            graceTimer += Time.deltaTime;
            wiggleTimer += Time.deltaTime;

            // Destroy is deferred, so the early return keeps the rest of this frame from running
            // on a dying snake.
            if (hasHit || timer >= lifetime)
            {
                Destroy(gameObject);
                return;
            }

            // AGGRESSIVE HOMING — snake wants to hit
            Player target = FindNearestEnemy();
            if (target != null)
            {
                Vector2 toTarget = ((Vector2)target.transform.position - (Vector2)transform.position).normalized;
                // The lerp result is renormalised because blending two unit vectors yields a
                // shorter vector.
                direction = Vector2.Lerp(direction, toTarget, turnSpeed * Time.deltaTime).normalized;
            }

            // WIGGLE
            float wiggleAmt = Mathf.Sin(wiggleTimer * 12f) * 0.4f;
            Vector2 perpendicular = new Vector2(-direction.y, direction.x);
            Vector2 wiggledDir = direction + perpendicular * wiggleAmt * 0.25f;

            // MOVE
            transform.position += (Vector3)(wiggledDir.normalized * speed * Time.deltaTime);

            // Wall check — but only after grace period
            if (graceTimer > gracePeriod)
            {
                // Probes along the unwiggled heading for one frame's travel plus 0.2: at 60 fps
                // that is 0.3 + 0.2 = 0.5 units.
                RaycastHit2D wallWarning = Physics2D.Raycast(
                    transform.position, direction,
                    speed * Time.deltaTime + 0.2f);
                // Trigger colliders are ignored, so only solid geometry can end the snake.
                if (wallWarning.collider != null && !wallWarning.collider.isTrigger)
                {
                    bool isPlayer = false;
                    // A collider belonging to a player, directly or through its hierarchy root, is
                    // not treated as a wall, so the snake keeps going and the hit check below can
                    // land.
                    foreach (Player p in PlayerManager.instance.players)
                    {
                        if (wallWarning.collider.transform.root == p.transform ||
                            wallWarning.collider.gameObject == p.gameObject)
                        {
                            isPlayer = true;
                            break;
                        }
                    }
                    if (!isPlayer)
                    {
                        Destroy(gameObject);
                        return;
                    }
                }
            }

            // ROTATE HEAD toward direction
            float headAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            // Atan2 gives the heading angle with the sprite's +x side forward, which is where the
            // eyes and tongue were placed.
            if (bodyParts.Count > 0)
                bodyParts[0].transform.rotation = Quaternion.Euler(0, 0, headAngle);

            // TONGUE FLICK
            if (tongue != null)
            {
                float tongueFlick = Mathf.Sin(wiggleTimer * 20f);
                // The tongue's local x oscillates between 0.18 and 0.42.
                tongue.transform.localPosition = new Vector3(0.3f + tongueFlick * 0.12f, 0f, 0f);
            }

            // BODY FOLLOWS
            bodyPositions.Insert(0, transform.position);
            // Trimming only the oldest entry holds the list at 70, which covers the highest index
            // read (13 × 4 = 52).
            if (bodyPositions.Count > bodyLength * 5)
                bodyPositions.RemoveAt(bodyPositions.Count - 1);

            for (int i = 1; i < bodyParts.Count; i++)
            {
                // Segment i sits where the head was 4 × i frames ago.
                int idx = i * 4;
                if (idx < bodyPositions.Count)
                {
                    bodyParts[i].transform.position = bodyPositions[idx];
                    if (idx + 1 < bodyPositions.Count)
                    {
                        // Points from the older sample to the newer one, so each segment faces the
                        // way it is travelling.
                        Vector3 segDir = bodyPositions[idx] - bodyPositions[idx + 1];
                        // A zero difference, when the head did not move between samples, would
                        // give no usable angle, so the previous rotation is kept.
                        if (segDir != Vector3.zero)
                        {
                            float segAngle = Mathf.Atan2(segDir.y, segDir.x) * Mathf.Rad2Deg;
                            bodyParts[i].transform.rotation = Quaternion.Euler(0, 0, segAngle);
                        }
                    }
                }
            }

            // HIT DETECTION — wider radius so it actually lands
            foreach (Player p in PlayerManager.instance.players)
            {
                // The owner and dead players can be neither hit nor homed on.
                if (p == owner || p.data.dead) continue;
                // A centre-to-centre distance under 1.8 counts as a hit; the return below limits
                // the snake to one victim.
                if (Vector2.Distance(transform.position, p.transform.position) < 1.8f && !hasHit)
                {
                    hasHit = true;

                    // BIG INSTANT DAMAGE
                    p.data.healthHandler.CallTakeDamage(
                        15f * Vector2.up, transform.position, null, null, true);

                    // SNAP SLAP
                    p.data.healthHandler.CallTakeForce(direction * 1500f, ForceMode2D.Impulse, false, true);

                    // Remove stale poison if already poisoned
                    SnakePoisonEffect existingPoison = p.GetComponent<SnakePoisonEffect>();
                    // Removing any existing poison makes a second bite restart the full 4-second
                    // poison instead of stacking a second effect.
                    if (existingPoison != null) Destroy(existingPoison);

                    // POISON — refresh fresh
                    p.gameObject.AddComponent<SnakePoisonEffect>().Init(p);

                    // IMPACT FLASH
                    SpawnHitVisual(p.transform.position);
                    // Stops after the first victim; the snake is destroyed on the next Update.
                    return;
                }
            }
        }

        /// <summary>
        /// Linear scan that returns null when there is no living player other than the owner.
        /// </summary>
        private Player FindNearestEnemy()
        {
            Player nearest = null;
            float closest = float.MaxValue;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p == owner || p.data.dead) continue;
                float d = Vector2.Distance(transform.position, p.transform.position);
                if (d < closest) { closest = d; nearest = p; }
            }
            return nearest;
        }

        /// <summary>
        /// The spark object is not parented to the snake, so it outlives the snake being destroyed
        /// on the next frame.
        /// </summary>
        private void SpawnHitVisual(Vector3 position)
        {
            GameObject vis = new GameObject("SnakeHit");
            vis.transform.position = position;
            vis.AddComponent<SnakeHitVisual>();
        }

        /// <summary>
        /// Releases the per-instance sprites and textures for the head, 13 body segments, both eyes
        /// and the tongue.
        /// </summary>
        void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }

        /// <summary>
        /// Each call creates a new 32×32 texture. The ellipse test weights dx by 0.6, which makes
        /// the shape wider along x, and maskX shrinks the limit on the +x side (0.7 at dx = 1),
        /// which narrows the front. Alpha is (1 − ellipse/maskX) × 3 clamped to 0–1, so pixels stay
        /// opaque until they reach two-thirds of the limit and then fade to the edge.
        /// </summary>
        private Sprite CreateSnakeHeadSprite()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size);
            float cx = size / 2f, cy = size / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dx = (x - cx) / cx, dy = (y - cy) / cy;
                    float ellipse = dx * dx * 0.6f + dy * dy;
                    float maskX = dx > 0 ? 1f - dx * 0.3f : 1f;
                    if (ellipse < maskX)
                        tex.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01((1f - ellipse / maskX) * 3f)));
                    else
                        tex.SetPixel(x, y, Color.clear);
                }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// A 16×16 white ellipse 1.5 times wider than tall. At x = 0, dx = −8/12 ≈ −0.67, so every
        /// column holds some pixels and the shape is rounded only at the top and bottom; the colour
        /// comes from the SpriteRenderer tint.
        /// </summary>
        private Sprite CreateSnakeBodySprite()
        {
            int size = 16;
            Texture2D tex = new Texture2D(size, size);
            float cx = size / 2f, cy = size / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dx = (x - cx) / (cx * 1.5f), dy = (y - cy) / cy;
                    tex.SetPixel(x, y, dx * dx + dy * dy < 1f ? Color.white : Color.clear);
                }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// Hard-edged 8×8 white disc of radius 4, tinted per use as eyes or tongue.
        /// </summary>
        private Sprite CreateDotSprite()
        {
            int size = 8;
            Texture2D tex = new Texture2D(size, size);
            float c = size / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    tex.SetPixel(x, y, Vector2.Distance(new Vector2(x, y), new Vector2(c, c)) <= c ? Color.white : Color.clear);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    // =========================================================
    // SNAKE HIT VISUAL
    // =========================================================

    public class SnakeHitVisual : MonoBehaviour
    {
        /// <summary>
        /// Seconds since spawn; the burst lasts 0.3 s.
        /// </summary>
        private float timer = 0f;
        private List<SpriteRenderer> sparks = new List<SpriteRenderer>();

        /// <summary>
        /// Creates five small green sparks at the centre, each with its own circle sprite.
        /// </summary>
        void Start()
        {
            for (int i = 0; i < 5; i++)
            {
                GameObject s = new GameObject("Spark" + i);
                s.transform.SetParent(transform);
                s.transform.localPosition = Vector3.zero;
                s.transform.localScale = Vector3.one * 0.15f;
                SpriteRenderer sr = s.AddComponent<SpriteRenderer>();
                sr.sprite = CreateCircleSprite();
                sr.sortingOrder = 150;
                sr.color = new Color(0.2f, 0.8f, 0.1f, 1f);
                sparks.Add(sr);
            }
        }

        void Update()
        {
            timer += Time.deltaTime;
            // Progress runs from 0 to 1 across the 0.3-second life.
            float progress = timer / 0.3f;
            foreach (var spark in sparks)
            {
                // Spark k flies outward at k × 72° to a radius of 1.5 × progress; at progress 0.5,
                // spark 1 is near (0.23, 0.71) with alpha 0.5 and scale 0.075.
                Vector2 outward = new Vector2(
                    Mathf.Cos(sparks.IndexOf(spark) * Mathf.PI * 2f / sparks.Count),
                    Mathf.Sin(sparks.IndexOf(spark) * Mathf.PI * 2f / sparks.Count)
                ) * progress * 1.5f;
                spark.transform.localPosition = new Vector3(outward.x, outward.y, 0f);
                spark.color = new Color(0.2f, 0.8f, 0.1f, 1f - progress);
                spark.transform.localScale = Vector3.one * 0.15f * (1f - progress);
            }
            // Checked after the sparks are drawn, so the last frame can show progress slightly
            // past 1.
            if (timer >= 0.3f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Frees the five spark sprites and their textures.
            CardArtManager.DestroySprites(gameObject);
        }

        /// <summary>
        /// Hard-edged 16×16 white disc, tinted green by the caller.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
            int size = 16;
            Texture2D tex = new Texture2D(size, size);
            float cx = size / 2f, cy = size / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(cx, cy));
                    tex.SetPixel(x, y, dist <= cx ? Color.white : Color.clear);
                }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    // =========================================================
    // SNAKE POISON EFFECT
    // =========================================================

    public class SnakePoisonEffect : MonoBehaviour
    {
        /// <summary>
        /// The poisoned player; this component lives on that player's object.
        /// </summary>
        private Player player;
        /// <summary>
        /// Duration, tick interval and damage together give about ten ticks of 10, roughly 100
        /// damage, over 4 seconds.
        /// </summary>
        private float duration = 4f;
        private float timer = 0f;
        private float tickInterval = 0.4f;
        private float tickTimer = 0f;
        private float damagePerTick = 10f;

        private GameObject poisonAura;
        private SpriteRenderer auraSr;
        /// <summary>
        /// Makes sure the visuals are built only once, whether Init or Start comes first.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Lets CleanUp run once, although both Update and OnDestroy call it.
        /// </summary>
        private bool cleaned = false;

        // Called by the snake right after adding the component
        public void Init(Player target)
        {
            // Sets the flag before CreateVisual so the later Start call does nothing.
            player = target;
            initialized = true;
            CreateVisual();
        }

        // Handles the case where the component was added without calling Init
        void Start()
        {
            // Fallback when the component was added without Init: the Player on the same object
            // becomes the target.
            if (!initialized)
            {
                player = GetComponent<Player>();
                initialized = true;
                CreateVisual();
            }
        }

        /// <summary>
        /// The aura and the drips are parented to the player, so they follow the player and are
        /// found again by CleanUp.
        /// </summary>
        private void CreateVisual()
        {
            poisonAura = new GameObject("PoisonAura");
            poisonAura.transform.SetParent(player.transform);
            poisonAura.transform.localPosition = Vector3.zero;
            poisonAura.transform.localScale = Vector3.one * 1.8f;

            auraSr = poisonAura.AddComponent<SpriteRenderer>();
            auraSr.sprite = CreateCircleSprite();
            auraSr.color = new Color(0.2f, 0.8f, 0f, 0.15f);
            // Sorting order −1 puts the aura behind sprites at the default order.
            auraSr.sortingOrder = -1;

            // CleanUp looks this container up by name, so the two strings must match.
            GameObject drips = new GameObject("PoisonDrips");
            drips.transform.SetParent(player.transform);
            drips.transform.localPosition = Vector3.zero;

            for (int i = 0; i < 4; i++)
            {
                GameObject drip = new GameObject("Drip" + i);
                drip.transform.SetParent(drips.transform);
                SpriteRenderer sr = drip.AddComponent<SpriteRenderer>();
                sr.sprite = CreateCircleSprite();
                sr.color = new Color(0.1f, 0.7f, 0f, 0.6f);
                sr.sortingOrder = 201;
                drip.transform.localScale = Vector3.one * 0.15f;
                // Offsets of 0, 0.7, 1.4 and 2.1 stagger the drips' start heights at 1.2, 0.5,
                // −0.2 and −0.9.
                drip.AddComponent<PoisonDrip>().offset = i * 0.7f;
            }
        }

        /// <summary>
        /// Destroy(this) removes only this component and leaves the player.
        /// </summary>
        void Update()
        {
            if (player == null || player.data.dead)
            {
                CleanUp();
                Destroy(this);
                return;
            }

            timer += Time.deltaTime;
            tickTimer += Time.deltaTime;

            // Pulse aura
            if (auraSr != null)
            {
                // Scale pulses between 1.5 and 2.1, and alpha between 0.08 and 0.22 at a slightly
                // different rate.
                float pulse = 1.8f + Mathf.Sin(timer * 4f) * 0.3f;
                poisonAura.transform.localScale = Vector3.one * pulse;
                float alpha = 0.15f + Mathf.Sin(timer * 5f) * 0.07f;
                auraSr.color = new Color(0.2f, 0.8f, 0f, alpha);
            }

            // Damage tick
            if (tickTimer >= tickInterval)
            {
                // Resetting to zero drops any overshoot past 0.4, so at lower frame rates the
                // ticks drift later and fewer of them fit in the duration.
                tickTimer = 0f;
                if (!player.data.dead)
                {
                    player.data.healthHandler.CallTakeDamage(
                        damagePerTick * Vector2.up,
                        player.transform.position,
                        null, null, true);
                }
            }

            // The tick check runs first, so a tick that falls due in the last frame still lands.
            if (timer >= duration)
            {
                CleanUp();
                Destroy(this);
            }
        }

        /// <summary>
        /// Releases the aura's generated sprite and texture before destroying it, then removes the
        /// drip container, whose drips free their own sprites in OnDestroy.
        /// </summary>
        private void CleanUp()
        {
            // Guard against double cleanup
            if (cleaned) return;
            cleaned = true;

            if (poisonAura != null)
            {
                CardArtManager.DestroySprites(poisonAura);
                Destroy(poisonAura);
            }
            if (player != null)
            {
                // Transform.Find searches only direct children of the player by name.
                Transform drips = player.transform.Find("PoisonDrips");
                if (drips != null) Destroy(drips.gameObject);
            }
        }

        void OnDestroy()
        {
            CleanUp();
        }

        /// <summary>
        /// 32×32 white disc whose alpha falls off linearly from 1 at the centre to 0 at radius 16;
        /// a pixel 8 away gets alpha 0.5.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size);
            float cx = size / 2f, cy = size / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(cx, cy));
                    tex.SetPixel(x, y, dist <= cy ? new Color(1, 1, 1, 1f - dist / cy) : Color.clear);
                }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    // =========================================================
    // POISON DRIP
    // =========================================================

    public class PoisonDrip : MonoBehaviour
    {
        /// <summary>
        /// Set by SnakePoisonEffect before Start runs, and used there to stagger the starting
        /// height.
        /// </summary>
        public float offset = 0f;
        /// <summary>
        /// Falls at 1.5 units/s, so a full pass from 1.2 to −1 takes about 1.47 s.
        /// </summary>
        private float speed = 1.5f;
        private float timer = 0f;
        private float resetHeight = 1.2f;

        void Start()
        {
            timer = offset;
            // Random sideways spread of ±0.3 around the player.
            float spread = UnityEngine.Random.Range(-0.3f, 0.3f);
            transform.localPosition = new Vector3(spread, resetHeight - offset, 0f);
        }

        void Update()
        {
            timer += Time.deltaTime;
            transform.localPosition += Vector3.down * speed * Time.deltaTime;

            // Below −1 the drip wraps back to the top with a new random spread.
            if (transform.localPosition.y < -1f)
            {
                float spread = UnityEngine.Random.Range(-0.3f, 0.3f);
                transform.localPosition = new Vector3(spread, resetHeight, 0f);
            }

            // The component is looked up every frame.
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                // InverseLerp maps y = 1.2 to 0 and y = −1 to 1, so alpha falls from 0.6 at the
                // top to 0 at the bottom; at y = 0.1 it is 0.3.
                float fade = Mathf.Lerp(0.6f, 0f,
                    Mathf.InverseLerp(resetHeight, -1f, transform.localPosition.y));
                sr.color = new Color(0.1f, 0.7f, 0f, fade);
            }
        }

        void OnDestroy()
        {
            // Frees this drip's own circle sprite and texture.
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
