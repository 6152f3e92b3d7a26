/*
 * Runs a five-second freeze each time its player blocks. Start hooks OnBlock onto the block's
 * BlockAction. OnBlock shows a banner, lays down a tinted overlay and uses FreezeUtility to freeze
 * every living opponent and every projectile not owned by this player, keeping the returned
 * records in two lists. While the stop lasts, Update advances the timer, freezes projectiles that
 * appear later and animates the overlay. At stopDuration it unfreezes everything and shows a
 * second banner. Update, LateUpdate and FixedUpdate each hold every record again. OnDestroy
 * unsubscribes and releases any freeze still active.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JojoCards
{
    public class TheWorldEffect : MonoBehaviour
    {
        private Player player;
        private Block block;
        /// <summary>
        /// Length of one stop in seconds. Update also uses it to start the flicker one second
        /// before the end.
        /// </summary>
        private float stopDuration = 5f;
        private bool isStopped;
        private float stopTimer;
        private GameObject timeStopOverlay;
        private SpriteRenderer overlaySr;

        /// <summary>
        /// Records returned by FreezeUtility. They are held each frame, passed back to the unfreeze
        /// calls, then cleared.
        /// </summary>
        private List<FreezeUtility.FrozenPlayer> frozenPlayers = new List<FreezeUtility.FrozenPlayer>();
        private List<FreezeUtility.FrozenBullet> frozenBullets = new List<FreezeUtility.FrozenBullet>();

        void Start()
        {
            player = GetComponent<Player>();
            // Needs a Player on the same GameObject; otherwise player is null and player.data
            // throws here.
            block = player.data.block;
            block.BlockAction += OnBlock;
        }

        void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // A block during an active stop is ignored, so the timer isn't reset and nothing is
            // frozen twice.
            if (isStopped) return;

            isStopped = true;
            stopTimer = 0f;

            ShowAnnouncement("ZA WARUDO!", 6);
            CreateOverlay();
            FreezeAll();
        }

        void CreateOverlay()
        {
            timeStopOverlay = new GameObject("TimeStopOverlay");
            timeStopOverlay.transform.position = Vector3.zero;
            // The 16-pixel square at 100 pixels per unit is 0.16 units wide, so a scale of 500
            // makes an 80-unit square centered on the world origin.
            timeStopOverlay.transform.localScale = Vector3.one * 500f;
            overlaySr = timeStopOverlay.AddComponent<SpriteRenderer>();
            overlaySr.sprite = CreateSquareSprite();
            overlaySr.color = new Color(0.9f, 0.8f, 0f, 0.04f);
            overlaySr.sortingOrder = 50;
        }

        void FreezeAll()
        {
            foreach (Player target in PlayerManager.instance.players)
            {
                // Skips the blocker and players who are already dead.
                if (target == player || target.data.dead) continue;
                var frozen = FreezeUtility.FreezePlayer(target);
                frozenPlayers.Add(frozen);
            }

            foreach (ProjectileHit proj in Object.FindObjectsOfType<ProjectileHit>())
            {
                if (proj.gameObject == null) continue;
                if (proj.ownPlayer == player) continue;
                var frozen = FreezeUtility.FreezeBullet(proj.gameObject);
                // FreezeBullet can return null; such a projectile is left untracked.
                if (frozen != null) frozenBullets.Add(frozen);
            }
        }

        void UnfreezeAll()
        {
            foreach (var frozen in frozenPlayers)
            {
                FreezeUtility.UnfreezePlayer(frozen);
            }
            frozenPlayers.Clear();

            foreach (var frozen in frozenBullets)
            {
                FreezeUtility.UnfreezeBullet(frozen);
            }
            frozenBullets.Clear();

            // Setting the reference to null lets a later call skip the overlay.
            if (timeStopOverlay != null) { CardArtManager.DestroySprites(timeStopOverlay); Destroy(timeStopOverlay); timeStopOverlay = null; }
        }

        void Update()
        {
            if (!isStopped) return;

            stopTimer += Time.deltaTime;

            foreach (var frozen in frozenPlayers)
            {
                FreezeUtility.HoldFrozenPlayer(frozen);
            }

            foreach (var frozen in frozenBullets)
            {
                FreezeUtility.HoldFrozenBullet(frozen);
            }

            // Catches projectiles fired during the stop. Each frame, every projectile not owned by
            // this player is matched against the tracked list, and any that isn't listed yet is
            // frozen.
            foreach (ProjectileHit proj in Object.FindObjectsOfType<ProjectileHit>())
            {
                if (proj.gameObject == null) continue;
                if (proj.ownPlayer == player) continue;
                bool already = false;
                foreach (var fb in frozenBullets) { if (fb.bullet == proj.gameObject) { already = true; break; } }
                if (!already)
                {
                    var frozen = FreezeUtility.FreezeBullet(proj.gameObject);
                    if (frozen != null) frozenBullets.Add(frozen);
                }
            }

            if (overlaySr != null)
            {
                // Alpha swings between 0.025 and 0.055 around 0.04.
                float pulse = 0.04f + Mathf.Sin(stopTimer * 2f) * 0.015f;
                overlaySr.color = new Color(0.9f, 0.8f, 0f, pulse);
            }

            // In the final second, from 4 to 5 seconds, a hard flicker replaces the pulse,
            // switching alpha between 0.08 and 0.02. sin(stopTimer * 15) changes sign about every
            // 0.21 seconds.
            if (stopTimer >= stopDuration - 1f && stopTimer < stopDuration)
            {
                float flicker = Mathf.Sin(stopTimer * 15f);
                if (overlaySr != null)
                {
                    overlaySr.color = new Color(0.9f, 0.8f, 0f, flicker > 0f ? 0.08f : 0.02f);
                }
            }

            if (stopTimer >= stopDuration)
            {
                // Clearing isStopped lets the next block start a fresh stop. UnfreezeAll also
                // empties both lists, so that stop starts with new records.
                isStopped = false;
                UnfreezeAll();
                ShowAnnouncement("TOKI WA UGOKI DASU", 5);
            }
        }

        void LateUpdate()
        {
            if (!isStopped) return;
            // Holding again after Update and in the physics step puts frozen objects back if other
            // scripts or physics moved them in between.
            foreach (var frozen in frozenPlayers) { FreezeUtility.HoldFrozenPlayer(frozen); }
            foreach (var frozen in frozenBullets) { FreezeUtility.HoldFrozenBullet(frozen); }
        }

        void FixedUpdate()
        {
            if (!isStopped) return;
            foreach (var frozen in frozenPlayers) { FreezeUtility.HoldFrozenPlayer(frozen); }
            foreach (var frozen in frozenBullets) { FreezeUtility.HoldFrozenBullet(frozen); }
        }

        void ShowAnnouncement(string text, int fontSize)
        {
            GameObject go = new GameObject("TimeAnnounce");
            // The banner starts three units above the player; TimeStopAnnouncement moves it, fades
            // it and destroys it.
            go.transform.position = player.transform.position + Vector3.up * 3f;

            GameObject bg = new GameObject("BG");
            bg.transform.SetParent(go.transform);
            bg.transform.localPosition = Vector3.zero;
            bg.transform.localScale = new Vector3(5f, 0.8f, 1f);
            var bgSr = bg.AddComponent<SpriteRenderer>();
            bgSr.sprite = CreateSquareSprite();
            bgSr.color = new Color(0.4f, 0.35f, 0f, 0.8f);
            // Sorting orders 299 and 300 draw the text over its background, and both over the
            // overlay at 50.
            bgSr.sortingOrder = 299;

            GameObject textObj = new GameObject("Text");
            textObj.transform.SetParent(go.transform);
            textObj.transform.localPosition = Vector3.zero;
            var tmp = textObj.AddComponent<TMPro.TextMeshPro>();
            tmp.text = text;
            tmp.fontSize = fontSize;
            tmp.alignment = TMPro.TextAlignmentOptions.Center;
            tmp.color = new Color(1f, 0.85f, 0f);
            tmp.sortingOrder = 300;

            go.AddComponent<TimeStopAnnouncement>();
        }

        void OnDestroy()
        {
            if (block) block.BlockAction -= OnBlock;
            // If the component is destroyed mid-stop, everything it froze is released.
            if (isStopped) UnfreezeAll();
        }

        /// <summary>
        /// Makes a new 16x16 white texture and sprite on each call; callers tint it through
        /// SpriteRenderer.color.
        /// </summary>
        private Sprite CreateSquareSprite()
        {
            int size = 16;
            Texture2D tex = new Texture2D(size, size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    tex.SetPixel(x, y, Color.white);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    /// <summary>
    /// Moves a banner upward at 0.3 units per second with a slight scale wobble for 2 seconds,
    /// fades it over the last 40 percent and then destroys it.
    /// </summary>
    public class TimeStopAnnouncement : MonoBehaviour
    {
        private float duration = 2f;
        private float timer;

        void Update()
        {
            timer += Time.deltaTime;
            transform.position += Vector3.up * 0.3f * Time.deltaTime;

            float scale = 1f + Mathf.Sin(timer * 5f) * 0.05f;
            transform.localScale = Vector3.one * scale;

            if (timer > duration * 0.6f)
            {
                // With duration 2, fading starts at 1.2 seconds. At 1.6 seconds, fade is 0.5.
                float fade = Mathf.Lerp(1f, 0f, (timer - duration * 0.6f) / (duration * 0.4f));
                foreach (var sr in GetComponentsInChildren<SpriteRenderer>())
                {
                    // Min keeps a sprite from getting more opaque than its set alpha. The
                    // background at 0.8 stays at 0.8 while fade is 1, then follows fade times 0.8.
                    Color c = sr.color; c.a = Mathf.Min(c.a, fade * 0.8f); sr.color = c;
                }
                foreach (var tmp in GetComponentsInChildren<TMPro.TextMeshPro>())
                {
                    Color c = tmp.color; c.a = fade; tmp.color = c;
                }
            }

            if (timer >= duration) Destroy(gameObject);
        }

        void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
