/*
 * Adds a card whose removal destroys an attached GoldExperienceRequiemEffect, along with that
 * effect and two short-lived visuals. Once started, the effect builds a pulsing four-layer aura
 * parented to the player and spawns a floating title banner. Each frame while its player lives, it
 * first counts down per-target cooldowns. It then pushes each other living player within
 * auraRadius away and upward, with an impulse that grows toward the centre. Each pushed player
 * gets a short cooldown and a GERLaunchVisual at their position. The launch visual and the banner
 * animate on their own timers and destroy their own game objects.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    public class GoldExperienceRequiem : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.FirepowerYellow;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Unity's bool conversion treats a missing or destroyed component as false, so removal
            // does nothing when no effect is attached.
            GoldExperienceRequiemEffect effect = player.gameObject.GetComponent<GoldExperienceRequiemEffect>();
            if (effect)
            {
                GameObject.Destroy(effect);
            }
        }

        protected override string GetTitle() { return "Gold Experience Requiem"; }
        protected override string GetDescription() { return "You will never reach the truth! Enemies are launched away from you."; }
        protected override GameObject GetCardArt() { return null; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Rare; }
        protected override CardInfoStat[] GetStats() {
            return new CardInfoStat[] {
                new CardInfoStat { positive = true, stat = "Repel Aura", amount = "5 Radius", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Launch", amount = "Massive", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Requires", amount = "Gold Experience", simepleAmount = CardInfoStat.SimpleAmount.notAssigned}
            }; 
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class GoldExperienceRequiemEffect : MonoBehaviour
    {
        private Player player;
        private GameObject auraVisual;
        private SpriteRenderer auraSprite;
        private SpriteRenderer innerAura;
        private SpriteRenderer ringSprite;
        private SpriteRenderer ring2Sprite;
        /// <summary>
        /// The world-unit distance for the launch check; the aura layers are also rescaled from it
        /// every frame.
        /// </summary>
        private float auraRadius = 5f;
        /// <summary>
        /// The full impulse before Update applies the distance falloff.
        /// </summary>
        private float launchForce = 25000f;
        private float launchCooldown = 0.5f;
        /// <summary>
        /// Remaining cooldown seconds for each launched player; a player with no entry can be
        /// launched at once.
        /// </summary>
        private Dictionary<Player, float> launchCooldowns = new Dictionary<Player, float>();

        private void Start()
        {
            // player must be set before CreateAura and ShowAnnouncement, which both read its
            // transform.
            player = GetComponent<Player>();
            CreateAura();
            ShowAnnouncement();
        }

        private void CreateAura()
        {
            auraVisual = new GameObject("GERAura");
            // Parenting the aura to the player makes it follow without per-frame positioning;
            // Update hides it while the player is dead.
            auraVisual.transform.SetParent(player.transform);
            auraVisual.transform.localPosition = Vector3.zero;

            GameObject outerObj = new GameObject("OuterAura");
            outerObj.transform.SetParent(auraVisual.transform);
            outerObj.transform.localPosition = Vector3.zero;
            // Update overwrites these starting scales every frame with the same base values plus a
            // sine pulse.
            outerObj.transform.localScale = Vector3.one * auraRadius * 2f;
            auraSprite = outerObj.AddComponent<SpriteRenderer>();
            auraSprite.sprite = CreateCircleSprite();
            // Negative sorting orders draw the aura behind sprites at order 0, and the outer fill
            // at -2 sits under the other three layers.
            auraSprite.color = new Color(1f, 0.85f, 0f, 0.04f);
            auraSprite.sortingOrder = -2;

            GameObject innerObj = new GameObject("InnerAura");
            innerObj.transform.SetParent(auraVisual.transform);
            innerObj.transform.localPosition = Vector3.zero;
            innerObj.transform.localScale = Vector3.one * auraRadius * 1.2f;
            innerAura = innerObj.AddComponent<SpriteRenderer>();
            innerAura.sprite = CreateCircleSprite();
            innerAura.color = new Color(1f, 0.9f, 0.2f, 0.03f);
            innerAura.sortingOrder = -1;

            GameObject ringObj = new GameObject("Ring1");
            ringObj.transform.SetParent(auraVisual.transform);
            ringObj.transform.localPosition = Vector3.zero;
            ringObj.transform.localScale = Vector3.one * auraRadius * 2f;
            ringSprite = ringObj.AddComponent<SpriteRenderer>();
            ringSprite.sprite = CreateRingSprite();
            ringSprite.color = new Color(1f, 0.85f, 0f, 0.12f);
            ringSprite.sortingOrder = -1;

            GameObject ring2Obj = new GameObject("Ring2");
            ring2Obj.transform.SetParent(auraVisual.transform);
            ring2Obj.transform.localPosition = Vector3.zero;
            ring2Obj.transform.localScale = Vector3.one * auraRadius * 1.5f;
            ring2Sprite = ring2Obj.AddComponent<SpriteRenderer>();
            ring2Sprite.sprite = CreateRingSprite();
            ring2Sprite.color = new Color(1f, 0.9f, 0.3f, 0.08f);
            ring2Sprite.sortingOrder = -1;
        }

        private void ShowAnnouncement()
        {
            GameObject announceObj = new GameObject("GERAnnounce");
            // The banner starts 3 units above the player and is not parented, so it stays where
            // the effect started apart from its own drift.
            announceObj.transform.position = player.transform.position + Vector3.up * 3f;

            GameObject bgObj = new GameObject("BG");
            bgObj.transform.SetParent(announceObj.transform);
            bgObj.transform.localPosition = Vector3.zero;
            bgObj.transform.localScale = new Vector3(6f, 0.8f, 1f);
            SpriteRenderer bgSr = bgObj.AddComponent<SpriteRenderer>();
            bgSr.sprite = CreateSquareSprite();
            // Tinting a white square gives a dark gold bar; sorting 299, under the text's 300,
            // keeps the text on top.
            bgSr.color = new Color(0.5f, 0.4f, 0f, 0.8f);
            bgSr.sortingOrder = 299;

            GameObject textObj = new GameObject("Text");
            textObj.transform.SetParent(announceObj.transform);
            textObj.transform.localPosition = Vector3.zero;
            TMPro.TextMeshPro text = textObj.AddComponent<TMPro.TextMeshPro>();
            text.text = "GOLD EXPERIENCE REQUIEM";
            text.fontSize = 4.5f;
            text.alignment = TMPro.TextAlignmentOptions.Center;
            text.color = new Color(1f, 0.85f, 0f, 1f);
            text.sortingOrder = 300;

            // GERAnnouncement handles the rise, the fade and the destruction of the whole banner.
            announceObj.AddComponent<GERAnnouncement>();
        }

        private void Update()
        {
            // With the player missing or dead, this frame hides the aura and skips both the
            // cooldown countdown and the launching.
            if (player == null || player.data.dead)
            {
                if (auraVisual != null) auraVisual.SetActive(false);
                return;
            }

            if (auraVisual != null && !auraVisual.activeSelf)
                auraVisual.SetActive(true);

            float time = Time.time;

            // Each layer pulses at its own rate around its base size. With auraRadius 5, for
            // example, the outer fill swings between 9.7 and 10.3.
            float outerPulse = auraRadius * 2f + Mathf.Sin(time * 2f) * 0.3f;
            auraSprite.transform.localScale = Vector3.one * outerPulse;

            float innerPulse = auraRadius * 1.2f + Mathf.Sin(time * 3f) * 0.2f;
            innerAura.transform.localScale = Vector3.one * innerPulse;

            float ringPulse = auraRadius * 2f + Mathf.Sin(time * 1.5f) * 0.4f;
            ringSprite.transform.localScale = Vector3.one * ringPulse;

            float ring2Pulse = auraRadius * 1.5f + Mathf.Sin(time * 2.5f + 1f) * 0.3f;
            ring2Sprite.transform.localScale = Vector3.one * ring2Pulse;

            // The ring alphas oscillate between 0.08 and 0.16 for the first ring and between 0.05
            // and 0.11 for the second.
            float ringAlpha = 0.12f + Mathf.Sin(time * 3f) * 0.04f;
            ringSprite.color = new Color(1f, 0.85f, 0f, ringAlpha);
            float ring2Alpha = 0.08f + Mathf.Sin(time * 4f) * 0.03f;
            ring2Sprite.color = new Color(1f, 0.9f, 0.3f, ring2Alpha);

            List<Player> toRemove = new List<Player>();
            // Iterates a copy, because assigning to launchCooldowns while enumerating it would
            // throw. Expired entries are collected and removed afterwards. At 60 frames per
            // second, a 0.5 second cooldown lasts about 30 frames.
            foreach (var cooldown in new Dictionary<Player, float>(launchCooldowns))
            {
                launchCooldowns[cooldown.Key] = cooldown.Value - Time.deltaTime;
                if (launchCooldowns[cooldown.Key] <= 0f)
                    toRemove.Add(cooldown.Key);
            }
            foreach (Player p in toRemove)
                launchCooldowns.Remove(p);

            foreach (Player otherPlayer in PlayerManager.instance.players)
            {
                // Every living player other than the owner is a target.
                if (otherPlayer == player || otherPlayer.data.dead) continue;

                float dist = Vector2.Distance(otherPlayer.transform.position, player.transform.position);
                if (dist <= auraRadius)
                {
                    // Players still cooling down are skipped, so one contact does not apply the
                    // impulse every frame.
                    if (launchCooldowns.ContainsKey(otherPlayer) && launchCooldowns[otherPlayer] > 0f)
                        continue;

                    // A player exactly at the centre gives a zero direction after normalizing,
                    // leaving only the upward part of the force.
                    Vector2 launchDir = ((Vector2)(otherPlayer.transform.position - player.transform.position)).normalized;
                    // The falloff is linear, 1 at the centre and 0 at the edge. Example: at
                    // distance 2.5 the multiplier is 0.5, giving 12500 along launchDir plus 5000
                    // upward.
                    float forceMultiplier = 1f - (dist / auraRadius);
                    
                    Vector2 force = launchDir * launchForce * forceMultiplier;
                    force += Vector2.up * launchForce * forceMultiplier * 0.4f;
                    
                    otherPlayer.data.healthHandler.CallTakeForce(force, ForceMode2D.Impulse, false, true, 0f);
                    
                    launchCooldowns[otherPlayer] = launchCooldown;
                    SpawnLaunchVisual(otherPlayer.transform.position);
                }
            }
        }

        private void SpawnLaunchVisual(Vector3 position)
        {
            GameObject visual = new GameObject("GERLaunch");
            visual.transform.position = position;
            visual.AddComponent<GERLaunchVisual>();
        }

        private void OnDestroy()
        {
            if (auraVisual != null)
            {
                CardArtManager.DestroySprites(auraVisual);
                GameObject.Destroy(auraVisual);
            }
        }

        /// <summary>
        /// Builds a new 64 by 64 texture whose alpha falls linearly from 1 at the centre to 0 at
        /// the edge. It is white so the renderer colour sets the hue. At 100 pixels per unit with a
        /// centre pivot, a scale of 1 is 0.64 units across.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
            int size = 64;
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
                        texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                    }
                    else
                    {
                        texture.SetPixel(x, y, Color.clear);
                    }
                }
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        private Sprite CreateRingSprite()
        {
            int size = 64;
            Texture2D texture = new Texture2D(size, size);
            float center = size / 2f;
            float radius = size / 2f;
            // Pixels within 2 of the edge form the ring; every other pixel is transparent.
            float innerRadius = radius - 2f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    if (dist <= radius && dist >= innerRadius)
                    {
                        texture.SetPixel(x, y, Color.white);
                    }
                    else
                    {
                        texture.SetPixel(x, y, Color.clear);
                    }
                }
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        private Sprite CreateSquareSprite()
        {
            // A plain white square, used only as a tintable background.
            int size = 16;
            Texture2D texture = new Texture2D(size, size);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    texture.SetPixel(x, y, Color.white);
                }
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    /// <summary>
    /// A one-shot burst of four expanding rings placed at a launched player; it removes itself when
    /// done.
    /// </summary>
    public class GERLaunchVisual : MonoBehaviour
    {
        private List<SpriteRenderer> rings = new List<SpriteRenderer>();
        private float duration = 0.4f;
        private float timer = 0f;

        private void Start()
        {
            for (int i = 0; i < 4; i++)
            {
                GameObject ring = new GameObject($"GERRing{i}");
                ring.transform.SetParent(transform);
                ring.transform.localPosition = Vector3.zero;
                SpriteRenderer sr = ring.AddComponent<SpriteRenderer>();
                sr.sprite = CreateRingSprite();
                // Orders 100 to 103 keep the burst above the aura and stack each later ring on
                // top.
                sr.sortingOrder = 100 + i;

                if (i == 0)
                    sr.color = new Color(1f, 1f, 0.5f, 1f);
                else if (i == 1)
                    sr.color = new Color(1f, 0.85f, 0f, 0.8f);
                else if (i == 2)
                    sr.color = new Color(1f, 0.7f, 0f, 0.6f);
                else
                    sr.color = new Color(1f, 0.5f, 0f, 0.4f);

                // Rings start invisible at zero scale until Update grows them.
                ring.transform.localScale = Vector3.zero;
                rings.Add(sr);
            }
        }

        private void Update()
        {
            timer += Time.deltaTime;

            for (int i = 0; i < rings.Count; i++)
            {
                // Ring i starts i times 0.04 seconds late and still ends at duration. Example:
                // ring 3 has delay 0.12; at timer 0.26 its progress is 0.14/0.28 = 0.5, so its
                // scale is 4 and its alpha 0.5.
                float delay = i * 0.04f;
                float progress = Mathf.Clamp01((timer - delay) / (duration - delay));

                float scale = Mathf.Lerp(0f, 8f, progress);
                rings[i].transform.localScale = Vector3.one * scale;

                Color c = rings[i].color;
                // Progress drives alpha from 1 to 0, replacing the alpha chosen in Start.
                c.a = Mathf.Lerp(1f, 0f, progress);
                rings[i].color = c;
            }

            // Destroyed 0.1 seconds after the last ring reaches full size.
            if (timer >= duration + 0.1f)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }

        private Sprite CreateRingSprite()
        {
            int size = 64;
            Texture2D texture = new Texture2D(size, size);
            float center = size / 2f;
            float radius = size / 2f;
            // A 4 pixel ring, twice as thick as the aura rings.
            float innerRadius = radius - 4f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    if (dist <= radius && dist >= innerRadius)
                    {
                        texture.SetPixel(x, y, Color.white);
                    }
                    else
                    {
                        texture.SetPixel(x, y, Color.clear);
                    }
                }
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    /// <summary>
    /// Drives the banner built by ShowAnnouncement: a slow rise and a slight size wobble, then a
    /// fade over the last 40 percent of its life before it destroys itself.
    /// </summary>
    public class GERAnnouncement : MonoBehaviour
    {
        private float timer = 0f;
        private float duration = 3f;

        private void Update()
        {
            timer += Time.deltaTime;
            
            // Rises 0.2 units per second, about 0.6 units over its life.
            transform.position += Vector3.up * 0.2f * Time.deltaTime;
            
            // The scale wobbles between 0.95 and 1.05.
            float scale = 1f + Mathf.Sin(timer * 5f) * 0.05f;
            transform.localScale = Vector3.one * scale;

            if (timer > duration * 0.6f)
            {
                // The fade starts at 1.8 seconds and lasts 1.2; at 2.4 seconds, for example, alpha
                // is 0.5.
                float fadeProgress = (timer - duration * 0.6f) / (duration * 0.4f);
                float alpha = Mathf.Lerp(1f, 0f, fadeProgress);
                
                foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
                {
                    Color c = sr.color;
                    // Mathf.Min only ever lowers a sprite's alpha, capping it at 0.8 times the
                    // fade, so the 0.8 background fades from where it started.
                    c.a = Mathf.Min(c.a, alpha * 0.8f);
                    sr.color = c;
                }
                
                foreach (TMPro.TextMeshPro tmp in GetComponentsInChildren<TMPro.TextMeshPro>())
                {
                    Color c = tmp.color;
                    c.a = alpha;
                    tmp.color = c;
                }
            }

            // Removed at 3 seconds, when the fade has reached 0.
            if (timer >= duration)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
