/*
 * Defines a card that, on block, heals the player back up to the health recorded about six seconds
 * earlier, at the cost of six extra seconds of block cooldown. Adding the card attaches
 * MandomEffect, which samples health every 0.1 s into a time-ordered list and, on each block,
 * picks the sample nearest to six seconds ago. A heal spawns two detached, self-destroying
 * objects: one driven by MandomRingVisual for the burst and one driven by MandomAnnouncement for
 * the floating text. Removing the card takes back the cooldown and destroys MandomEffect, whose
 * OnDestroy drops the block subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnboundLib;
using UnboundLib.Cards;

namespace JojoCards
{
    public class Mandom : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Marked as not stackable, so a player holds one MandomEffect and one +6 s cooldown.
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.ColdBlue;
        }
        
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The +6 s here and the -6 s in OnRemoveCard must stay equal, or removing the card
            // leaves a lasting cooldown change.
            block.cdAdd += 6f;
            
            player.gameObject.AddComponent<MandomEffect>();
        }
        
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            block.cdAdd -= 6f;
            MandomEffect effect = player.gameObject.GetComponent<MandomEffect>();
            if (effect != null)
            {
                UnityEngine.Object.Destroy(effect);
            }
        }
        
        protected override string GetTitle()
        {
            return "Mandom";
        }
        
        protected override string GetDescription()
        {
            return "Block to rewind your health back to what it was 6 seconds ago.";
        }
        
        protected override GameObject GetCardArt()
        {
            return null;
        }
        
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "On Block", amount = "Rewind Health", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Rewind", amount = "6 Seconds", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Block Cooldown", amount = "+6s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
    }
    
    /// <summary>
    /// Lives on the player's GameObject and reads Player in Start, so it must be added to an object
    /// that carries Player.
    /// </summary>
    public class MandomEffect : MonoBehaviour
    {
        private Player player;
        private Block block;
        
        /// <summary>
        /// The look-back target in seconds. Update keeps history one second longer (7 s) so that a
        /// sample near the target still exists when the player blocks.
        /// </summary>
        private float rewindTime = 6f;
        /// <summary>
        /// Sampling period; with 7 s of history the list holds roughly 70 entries at most.
        /// </summary>
        private float recordInterval = 0.1f;
        private float recordTimer;
        
        private struct HealthSnapshot
        {
            public float time;
            public float health;
        }
        
        /// <summary>
        /// Oldest first, because Update only appends at the end; that ordering lets pruning stop at
        /// the first sample that is young enough.
        /// </summary>
        private LinkedList<HealthSnapshot> healthHistory = new LinkedList<HealthSnapshot>();
        
        private void Start()
        {
            player = GetComponent<Player>();
            block = player.data.block;
            
            block.BlockAction += OnBlock;
        }
        
        private void Update()
        {
            // No samples are taken while dead, which leaves a gap in the history.
            if (player == null || player.data.dead) return;
            
            recordTimer += Time.deltaTime;
            if (recordTimer >= recordInterval)
            {
                // The timer is reset to zero rather than reduced by the interval, so at most one
                // sample is taken per frame and any overshoot is dropped.
                recordTimer = 0f;
                healthHistory.AddLast(new HealthSnapshot
                {
                    time = Time.time,
                    health = player.data.health
                });
                
                // Drops samples older than 7 s. Example: at Time.time 20, a sample stamped 12.9 is
                // 7.1 s old and is removed, while one stamped 13.05 stays.
                while (healthHistory.Count > 0 && Time.time - healthHistory.First.Value.time > rewindTime + 1f)
                {
                    healthHistory.RemoveFirst();
                }
            }
        }
        
        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            if (player == null || player.data.dead) return;
            
            // Example: a block at Time.time 20 targets 14, and with samples every 0.1 s the
            // nearest lies within about 0.05 s of it. If health was 80 then and is 50 now, 30 is
            // healed.
            float targetTime = Time.time - rewindTime;
            float healthToRestore = player.data.health;
            
            HealthSnapshot closest = new HealthSnapshot();
            float closestDiff = float.MaxValue;
            bool found = false;
            
            // A linear scan over the whole list in which the smallest absolute gap wins. On a tie
            // the earlier sample is kept because the test is strictly less-than. If the history
            // covers less than six seconds, the oldest sample is the nearest.
            foreach (var snapshot in healthHistory)
            {
                float diff = Mathf.Abs(snapshot.time - targetTime);
                if (diff < closestDiff)
                {
                    closestDiff = diff;
                    closest = snapshot;
                    found = true;
                }
            }
            
            // With an empty history nothing is found, and healthToRestore keeps the current
            // health, so no heal happens.
            if (found)
            {
                healthToRestore = closest.health;
            }
            
            // Only gains are applied: if health was lower back then, the block changes nothing and
            // shows no effects.
            if (healthToRestore > player.data.health)
            {
                float healAmount = healthToRestore - player.data.health;
                player.data.healthHandler.Heal(healAmount);
                
                SpawnRewindVisual();
                ShowAnnouncement();
            }
            
            // History is cleared on every block, healed or not. The next block can therefore only
            // look back to samples taken after this one; blocking again within six seconds picks
            // the oldest of those.
            healthHistory.Clear();
        }
        
        private void SpawnRewindVisual()
        {
            // Not parented to the player, so the burst stays where the block happened while the
            // player moves on.
            GameObject visualObj = new GameObject("MandomRewind");
            visualObj.transform.position = transform.position;
            
            // Create multiple rings for layered effect
            for (int i = 0; i < 3; i++)
            {
                GameObject ringObj = new GameObject("Ring" + i);
                ringObj.transform.SetParent(visualObj.transform);
                ringObj.transform.localPosition = Vector3.zero;
                ringObj.transform.localScale = Vector3.zero;
                
                SpriteRenderer sr = ringObj.AddComponent<SpriteRenderer>();
                // The 32-pixel ring is 0.32 units wide at 100 pixels per unit, above
                // MandomRingVisual's 0.25 cutoff, so it takes the ring path.
                sr.sprite = CreateRingSprite();
                sr.sortingOrder = 100 + i;
                
                // Rose pink colors
                if (i == 0)
                    sr.color = new Color(1f, 0.4f, 0.7f, 0.9f); // Light pink
                else if (i == 1)
                    sr.color = new Color(0.9f, 0.3f, 0.6f, 0.7f); // Medium pink
                else
                    sr.color = new Color(0.8f, 0.2f, 0.5f, 0.5f); // Dark pink
            }
            
            // Burst animation
            visualObj.AddComponent<MandomRingVisual>();
            
            // Add sparkle particles around
            for (int i = 0; i < 8; i++)
            {
                // MandomRingVisual was already added, but its Update cannot run before this method
                // returns, so it sees all eleven children.
                GameObject particle = new GameObject("Particle" + i);
                particle.transform.SetParent(visualObj.transform);
                particle.transform.localPosition = Vector3.zero;
                particle.transform.localScale = Vector3.one * 0.15f;
                
                SpriteRenderer psr = particle.AddComponent<SpriteRenderer>();
                // The 16-pixel dot is 0.16 units wide, under the 0.25 cutoff, so MandomRingVisual
                // treats it as a particle.
                psr.sprite = CreateCircleSprite();
                psr.color = new Color(1f, 0.5f, 0.8f, 1f);
                psr.sortingOrder = 150;
            }
        }
        
        private void ShowAnnouncement()
        {
            GameObject announceObj = new GameObject("MandomAnnounce");
            // Placed 2.5 units above the player and left unparented, like the burst.
            announceObj.transform.position = transform.position + Vector3.up * 2.5f;
            
            // Background
            GameObject bgObj = new GameObject("BG");
            bgObj.transform.SetParent(announceObj.transform);
            bgObj.transform.localPosition = Vector3.zero;
            // The 16-pixel square is 0.16 units, so this background ends up about 0.56 by 0.1
            // units.
            bgObj.transform.localScale = new Vector3(3.5f, 0.6f, 1f);
            
            SpriteRenderer bgSr = bgObj.AddComponent<SpriteRenderer>();
            bgSr.sprite = CreateSquareSprite();
            bgSr.color = new Color(0.5f, 0.2f, 0.4f, 0.8f); // Rose dark
            bgSr.sortingOrder = 299;
            
            // Text
            GameObject textObj = new GameObject("Text");
            textObj.transform.SetParent(announceObj.transform);
            textObj.transform.localPosition = Vector3.zero;
            
            TextMeshPro tmp = textObj.AddComponent<TextMeshPro>();
            tmp.text = "MANDOM!";
            tmp.fontSize = 5f;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = new Color(1f, 0.6f, 0.85f, 1f);
            // Order 300 keeps the text above the 299 background.
            tmp.sortingOrder = 300;
            
            // Add movement component
            announceObj.AddComponent<MandomAnnouncement>();
        }
        
        private void OnDestroy()
        {
            if (block != null)
            {
                // Stops the block event from calling into this component once it is destroyed, for
                // example after the card is removed.
                block.BlockAction -= OnBlock;
            }
        }
        
        private Sprite CreateCircleSprite()
        {
            int size = 16;
            Texture2D tex = new Texture2D(size, size);
            float center = size / 2f;
            float radius = size / 2f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    // Alpha falls from 1 at the center to 0 at the edge, giving a soft dot.
                    tex.SetPixel(x, y, dist <= radius ? new Color(1f, 1f, 1f, 1f - dist/radius) : Color.clear);
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100);
        }
        
        private Sprite CreateRingSprite()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size);
            float center = size / 2f;
            float outerRadius = size / 2f;
            // The band is the 3 pixels between radius 13 and 16.
            float innerRadius = outerRadius - 3f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    tex.SetPixel(x, y, (dist <= outerRadius && dist >= innerRadius) ? Color.white : Color.clear);
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100);
        }
        
        private Sprite CreateSquareSprite()
        {
            int size = 16;
            Texture2D tex = new Texture2D(size, size);
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    tex.SetPixel(x, y, Color.white);
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100);
        }
    }
    
    /// <summary>
    /// Animates the children built by SpawnRewindVisual for 0.5 s and then destroys its object.
    /// </summary>
    public class MandomRingVisual : MonoBehaviour
    {
        private float duration = 0.5f;
        private float timer;
        
        private void Update()
        {
            timer += Time.deltaTime;
            
            // Burst out and fade
            int i = 0;
            // i is the child's hierarchy position, so rings are 0 to 2 and particles 3 to 10. It
            // also advances past children that have no SpriteRenderer.
            foreach (Transform child in transform)
            {
                SpriteRenderer sr = child.GetComponent<SpriteRenderer>();
                if (sr == null) { i++; continue; }
                
                // Rings use the larger sprite
                bool isRing = sr.sprite != null && sr.sprite.bounds.size.x > 0.25f;
                
                if (isRing)
                {
                    // Rings expand with staggered timing
                    float delay = i * 0.08f;
                    // Same stagger scheme as the explosion: every ring ends at 0.5 s, and ring 2
                    // starts at 0.16 s. At full scale 5, the 0.32-unit ring is 1.6 units across.
                    float t = Mathf.Clamp01((timer - delay) / (duration - delay));
                    child.localScale = Vector3.one * Mathf.Lerp(0f, 5f, t);
                    
                    Color c = sr.color;
                    c.a = Mathf.Lerp(0.9f, 0f, t);
                    sr.color = c;
                }
                else
                {
                    // Particles burst outward
                    float angle = (i * Mathf.PI * 2f / 8f) + timer * 6f;
                    // Indices 3 to 10 still give eight angles 45 degrees apart, and the set spins
                    // at 6 radians per second. At 0.5 s the particles sit 2 units out.
                    float dist = timer * 4f;
                    child.localPosition = new Vector3(
                        Mathf.Cos(angle) * dist,
                        Mathf.Sin(angle) * dist,
                        0f
                    );
                    
                    Color c = sr.color;
                    // Alpha and scale both fall linearly to zero at 0.5 s, the moment the object
                    // is destroyed.
                    c.a = 1f - timer / duration;
                    sr.color = c;
                    child.localScale = Vector3.one * (0.15f * (1f - timer / duration));
                }
                i++;
            }
            
            if (timer >= duration)
            {
                Destroy(gameObject);
            }
        }
        
        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
    
    /// <summary>
    /// Floats the announcement upward for 2 s, fades it over the last 0.8 s, then destroys it.
    /// </summary>
    public class MandomAnnouncement : MonoBehaviour
    {
        private float duration = 2f;
        private float timer;
        
        private void Update()
        {
            timer += Time.deltaTime;
            
            // Rise and fade
            transform.position += Vector3.up * 0.3f * Time.deltaTime;
            // Scale wobbles by up to 5 percent around 1, at 5 radians per second.
            transform.localScale = Vector3.one * (1f + Mathf.Sin(timer * 5f) * 0.05f);
            
            if (timer > duration * 0.6f)
            {
                // Mathf.Lerp clamps its input, so fade runs from 1 at 1.2 s to 0 at 2 s and never
                // goes below 0.
                float fade = Mathf.Lerp(1f, 0f, (timer - duration * 0.6f) / (duration * 0.4f));
                foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
                {
                    Color c = sr.color;
                    // Min means sprite alpha can only drop, capped at 80 percent of fade. Example
                    // at timer 1.6: fade = 0.5, so the 0.8 background drops to 0.4 and the text to
                    // 0.5.
                    c.a = Mathf.Min(c.a, fade * 0.8f);
                    sr.color = c;
                }
                foreach (TextMeshPro tmp in GetComponentsInChildren<TextMeshPro>())
                {
                    Color c = tmp.color;
                    c.a = fade;
                    tmp.color = c;
                }
            }
            
            if (timer >= duration)
            {
                Destroy(gameObject);
            }
        }
        
        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
