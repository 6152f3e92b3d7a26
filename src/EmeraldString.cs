/*
 * Draws a pulsing green line between two world points and traps the first living player, other
 * than the owner, who comes within 0.8 units of the segment. Start builds the visuals as children:
 * a thin main LineRenderer, a wider translucent glow line, and a circle sprite at each end. Until
 * something is caught, Update animates them and scans PlayerManager's players with DistToLine. On
 * a catch it freezes that player through FreezeUtility, turns the line orange and spawns a
 * TrapSparkVisual burst. The hold is then reapplied in Update, LateUpdate and FixedUpdate, and
 * after stunDuration seconds the player is unfrozen and the object destroyed.
 */
using UnityEngine;

namespace JojoCards
{
    public class EmeraldString : MonoBehaviour
    {
        /// <summary>
        /// Endpoints in world space. Start copies them into the renderers and markers once, so they
        /// must be set before Start runs; later changes are not drawn, though the trap scan reads
        /// the current values every frame.
        /// </summary>
        public Vector3 pointA;
        public Vector3 pointB;
        /// <summary>
        /// The one player the trap scan skips, apart from dead ones.
        /// </summary>
        public Player owner;

        private LineRenderer mainLine;
        private LineRenderer glowLine;
        private float timer;
        /// <summary>
        /// Set on the first catch and never cleared, so each string traps at most one player.
        /// </summary>
        private bool hasTrapped;
        /// <summary>
        /// Distance from the segment, in world units, below which a player is caught.
        /// </summary>
        private float trapRadius = 0.8f;
        private float stunTimer = 0f;
        private float stunDuration = 3f;
        /// <summary>
        /// Handle returned by FreezeUtility.FreezePlayer and passed back to HoldFrozenPlayer and
        /// UnfreezePlayer; it stays null until a catch.
        /// </summary>
        private FreezeUtility.FrozenPlayer frozenData;
        private SpriteRenderer pointASr;
        private SpriteRenderer pointBSr;

        private void Start()
        {
            // Main emerald line
            GameObject mainObj = new GameObject("MainLine");
            mainObj.transform.SetParent(transform);
            mainLine = mainObj.AddComponent<LineRenderer>();
            // Each renderer gets its own Material instance, which OnDestroy destroys explicitly.
            mainLine.material = new Material(Shader.Find("Sprites/Default"));
            mainLine.startWidth = 0.1f;
            mainLine.endWidth = 0.1f;
            mainLine.positionCount = 2;
            // World-space positions let SetPosition take pointA and pointB directly, regardless of
            // where this object's transform sits.
            mainLine.useWorldSpace = true;
            mainLine.SetPosition(0, pointA);
            mainLine.SetPosition(1, pointB);

            // Bright emerald color
            mainLine.startColor = new Color(0f, 1f, 0.3f, 0.8f);
            mainLine.endColor = new Color(0f, 1f, 0.3f, 0.8f);
            // Sorting order 49 for the glow, 50 for the main line and 51 for the end markers keeps
            // the thin line over its glow and the dots over both.
            mainLine.sortingOrder = 50;

            // Add a wider glow line behind
            GameObject glowObj = new GameObject("GlowLine");
            glowObj.transform.SetParent(transform);
            glowLine = glowObj.AddComponent<LineRenderer>();
            glowLine.material = new Material(Shader.Find("Sprites/Default"));
            glowLine.startWidth = 0.35f;
            glowLine.endWidth = 0.35f;
            glowLine.positionCount = 2;
            glowLine.useWorldSpace = true;
            glowLine.SetPosition(0, pointA);
            glowLine.SetPosition(1, pointB);
            glowLine.startColor = new Color(0f, 1f, 0.3f, 0.15f);
            glowLine.endColor = new Color(0f, 1f, 0.3f, 0.15f);
            glowLine.sortingOrder = 49;

            // Point A marker (circle)
            GameObject pointAObj = new GameObject("PointA");
            pointAObj.transform.SetParent(transform);
            pointAObj.transform.position = pointA;
            // The 16-pixel circle at 100 pixels per unit is 0.16 units wide, so a scale of 0.25
            // makes each dot about 0.04 units across.
            pointAObj.transform.localScale = Vector3.one * 0.25f;
            pointASr = pointAObj.AddComponent<SpriteRenderer>();
            pointASr.sprite = CreateCircleSprite();
            pointASr.color = new Color(0f, 1f, 0.3f, 0.9f);
            pointASr.sortingOrder = 51;

            // Point B marker (circle)
            GameObject pointBObj = new GameObject("PointB");
            pointBObj.transform.SetParent(transform);
            pointBObj.transform.position = pointB;
            pointBObj.transform.localScale = Vector3.one * 0.25f;
            pointBSr = pointBObj.AddComponent<SpriteRenderer>();
            pointBSr.sprite = CreateCircleSprite();
            pointBSr.color = new Color(0f, 1f, 0.3f, 0.9f);
            pointBSr.sortingOrder = 51;
        }

        private void Update()
        {
            // The one timer drives every pulse below; the main line width swings between 0.08 and
            // 0.12 about every 2.1 seconds (2π/3).
            timer += Time.deltaTime;

            // Pulse effect on the main line
            mainLine.startWidth = 0.1f + Mathf.Sin(timer * 3f) * 0.02f;
            mainLine.endWidth = mainLine.startWidth;

            // Pulse the glow
            float glowWidth = 0.35f + Mathf.Sin(timer * 2f) * 0.05f;
            glowLine.startWidth = glowWidth;
            glowLine.endWidth = glowWidth;

            // Glow alpha swings between 0.10 and 0.20, on a faster rate than its width pulse.
            float glowAlpha = 0.15f + Mathf.Sin(timer * 4f) * 0.05f;
            glowLine.startColor = new Color(0f, 1f, 0.3f, glowAlpha);
            glowLine.endColor = new Color(0f, 1f, 0.3f, glowAlpha);

            if (!hasTrapped)
            {
                // Check for enemy players crossing the line
                Player[] players = PlayerManager.instance.players;
                // Players are checked in array order, so only the first one in range is caught
                // this frame.
                for (int i = 0; i < players.Length; i++)
                {
                    Player p = players[i];
                    // Dead players and the owner are never caught.
                    if (p == owner || p.data.dead) continue;

                    // Example: pointA (0,0), pointB (4,0) and a player at (2,0.5) give 0.5, which
                    // is under trapRadius 0.8, so the player is caught.
                    float distToLine = DistToLine(p.transform.position, pointA, pointB);
                    if (distToLine < trapRadius)
                    {
                        hasTrapped = true;
                        stunTimer = 0f;
                        frozenData = FreezeUtility.FreezePlayer(p);

                        // Flash the line orange while holding the target
                        mainLine.startColor = new Color(1f, 0.3f, 0f, 0.9f);
                        mainLine.endColor = new Color(1f, 0.3f, 0f, 0.9f);

                        SpawnSparks(p.transform.position);
                        // Returning skips the rest of the scan; the trapped branch starts on the
                        // next frame.
                        return;
                    }
                }
            }
            else
            {
                // Already trapped, countdown
                stunTimer += Time.deltaTime;

                // Hold the trapped player in place every frame
                if (frozenData != null && frozenData.player != null && !frozenData.player.data.dead)
                {
                    // Reached only while the target exists and is alive; the countdown above runs
                    // either way.
                    FreezeUtility.HoldFrozenPlayer(frozenData);
                }

                // Remove trap after duration
                if (stunTimer >= stunDuration)
                {
                    // After stunDuration (3 s) the target is released and the whole string,
                    // children included, is destroyed.
                    if (frozenData != null)
                    {
                        FreezeUtility.UnfreezePlayer(frozenData);
                    }
                    UnityEngine.Object.Destroy(gameObject);
                }

                // Fade near end
                float fade = 1f;
                // In the last second, fade falls linearly from 1 to 0. At stunTimer 2.5 it is 0.5,
                // giving the orange line alpha 0.45 and the glow alpha 0.075.
                if (stunTimer > stunDuration - 1f)
                {
                    fade = (stunDuration - stunTimer);
                    mainLine.startColor = new Color(1f, 0.3f, 0f, 0.9f * fade);
                    mainLine.endColor = mainLine.startColor;
                    glowLine.startColor = new Color(0f, 1f, 0.3f, 0.15f * fade);
                    glowLine.endColor = glowLine.startColor;
                    // The end markers fade too but keep their green color.
                    pointASr.color = new Color(0f, 1f, 0.3f, 0.9f * fade);
                    pointBSr.color = pointASr.color;
                }
            }
        }

        /// <summary>
        /// LateUpdate and FixedUpdate use the same guard as Update, so nothing is held before a
        /// catch or once the target is null or dead.
        /// </summary>
        private void LateUpdate()
        {
            // Hold again after all Update calls in the same frame
            if (hasTrapped && frozenData != null && frozenData.player != null && !frozenData.player.data.dead)
            {
                FreezeUtility.HoldFrozenPlayer(frozenData);
            }
        }

        private void FixedUpdate()
        {
            // Hold again on every physics step
            if (hasTrapped && frozenData != null && frozenData.player != null && !frozenData.player.data.dead)
            {
                FreezeUtility.HoldFrozenPlayer(frozenData);
            }
        }

        private void OnDestroy()
        {
            // Guarantee unfreeze when the string is destroyed
            if (hasTrapped && frozenData != null)
            {
                FreezeUtility.UnfreezePlayer(frozenData);
            }
            // Each line's Material instance from Start is then destroyed; the null checks cover
            // the case where Start never ran.
            CardArtManager.DestroySprites(gameObject);
            if (mainLine != null) UnityEngine.Object.Destroy(mainLine.material);
            if (glowLine != null) UnityEngine.Object.Destroy(glowLine.material);
        }

        /// <summary>
        /// Returns the shortest distance from pt to segment ab. The projection of pt onto ab is
        /// clamped to the segment, so a point beyond either end is measured to that endpoint.
        /// Example: a (0,0), b (4,0), pt (6,0) projects to 1.5, clamps to 1, and the result is 2.
        /// </summary>
        private float DistToLine(Vector3 pt, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float ablen = ab.magnitude;
            // Endpoints closer than 0.001 are treated as one point, which avoids dividing by a
            // near-zero length.
            if (ablen < 0.001f) return Vector3.Distance(pt, a);
            Vector3 dir = ab / ablen;
            float proj = Mathf.Clamp01(Vector3.Dot(pt - a, dir) / ablen);
            Vector3 closest = a + dir * (proj * ablen);
            return Vector3.Distance(pt, closest);
        }

        /// <summary>
        /// Creates an unparented burst of six green dots at pos, all starting at its center.
        /// Because it is not a child of the string, it outlives the string; TrapSparkVisual
        /// spreads, fades and destroys the dots.
        /// </summary>
        private void SpawnSparks(Vector3 pos)
        {
            GameObject sparks = new GameObject("TrapSparks");
            sparks.transform.position = pos;

            for (int i = 0; i < 6; i++)
            {
                GameObject spark = new GameObject($"S{i}");
                spark.transform.SetParent(sparks.transform);
                spark.transform.localPosition = Vector3.zero;
                spark.transform.localScale = Vector3.one * 0.2f;
                SpriteRenderer sr = spark.AddComponent<SpriteRenderer>();
                sr.sprite = CreateCircleSprite();
                sr.color = new Color(0f, 1f, 0.3f, 1f);
                // Order 150 draws the sparks above every part of the string.
                sr.sortingOrder = 150;
            }

            sparks.AddComponent<TrapSparkVisual>();
        }

        /// <summary>
        /// Builds a new 16×16 texture on each call. Alpha falls linearly from 1 at the center to 0
        /// at radius 8, so a pixel 4 away gets 0.5; pixels outside the radius are clear.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
            int size = 16;
            Texture2D texture = new Texture2D(size, size);
            float center = size / 2f;
            float radius = size / 2f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    if (dist <= radius)
                    {
                        float alpha = 1f - (dist / radius);
                        texture.SetPixel(x, y, new Color(1, 1, 1, alpha));
                    }
                    else
                    {
                        texture.SetPixel(x, y, Color.clear);
                    }
                }
            }

            // Apply uploads the SetPixel writes; at 100 pixels per unit the sprite is 0.16 units
            // wide before scaling.
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    /// <summary>
    /// Animates a spark burst for 0.3 seconds, then destroys itself. It moves whatever children its
    /// object has; SpawnSparks gives it six.
    /// </summary>
    public class TrapSparkVisual : MonoBehaviour
    {
        private float timer;

        private void Update()
        {
            timer += Time.deltaTime;
            // progress goes from 0 to 1 over 0.3 s and drives every property below.
            float progress = timer / 0.3f;

            int i = 0;
            foreach (Transform child in transform)
            {
                // Children start 60° apart (2π/6) and the whole ring turns 4 radians over the
                // burst; at progress 0.5 the ring's radius is 0.75.
                float angle = i * Mathf.PI * 2f / 6f + progress * 4f;
                float dist = progress * 1.5f;
                child.localPosition = new Vector3(
                    Mathf.Cos(angle) * dist,
                    Mathf.Sin(angle) * dist,
                    0
                );

                SpriteRenderer sr = child.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    float alpha = 1f - progress;
                    sr.color = new Color(0f, 1f, 0.3f, alpha);
                }

                // Scale shrinks from 0.2 to 0 in step with alpha.
                child.localScale = Vector3.one * (0.2f * (1f - progress));
                i++;
            }

            if (timer >= 0.3f)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
