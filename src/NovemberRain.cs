/*
 * Defines a card whose block toggles a rain of bullets around the player, for two extra seconds of
 * block cooldown. Adding the card attaches NovemberRainEffect, and every block flips it between on
 * and off. While it is on, the gun's attackSpeed is pinned at float.MaxValue and a stand sprite
 * hovers above the player. Update also spawns a bullet every 0.06 s, 15 units up at a random
 * sideways offset of up to 9 units, each handed to a RainBullet with its owner and damage set.
 * Turning it off, dying or removing the card restores the saved attackSpeed and destroys the
 * stand.
 */
using System;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;

namespace JojoCards
{
    public class NovemberRain : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.TechWhite;
        }
        
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Must match the -2 s in OnRemoveCard.
            block.cdAdd += 2f;
            player.gameObject.AddComponent<NovemberRainEffect>();
        }
        
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            block.cdAdd -= 2f;
            NovemberRainEffect effect = player.gameObject.GetComponent<NovemberRainEffect>();
            if (effect != null)
            {
                UnityEngine.Object.Destroy(effect);
            }
        }
        
        protected override string GetTitle()
        {
            return "November Rain";
        }
        
        protected override string GetDescription()
        {
            return "Block to toggle a rain of bullets around you. Can't shoot while active.";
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
                new CardInfoStat { positive = true, stat = "Block Toggle", amount = "Bullet Rain", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Rain Radius", amount = "9 Meters", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "While Active", amount = "Can't Shoot", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
    }
    
    /// <summary>
    /// Must sit on an object that has Player; Start reads the gun and the block from it.
    /// </summary>
    public class NovemberRainEffect : MonoBehaviour
    {
        private Player player;
        private Gun gun;
        private Block block;
        
        private float rainRadius = 9f;
        /// <summary>
        /// One bullet per 0.06 s is about 16.7 per second. Update spawns at most one per frame, so
        /// frame rates below that produce fewer bullets.
        /// </summary>
        private float spawnInterval = 0.06f;
        private float spawnTimer;
        private float bulletDamage = 12f;
        /// <summary>
        /// Height above the player where bullets start; the stand floats 2 units below it.
        /// </summary>
        private float spawnHeight = 15f;
        
        private bool isActive;
        private float savedAttackSpeed;
        /// <summary>
        /// Guards savedAttackSpeed so that a second Activate cannot overwrite it with
        /// float.MaxValue.
        /// </summary>
        private bool hasStoredAttackSpeed;
        
        // Stand visual
        private GameObject standVisual;
        private SpriteRenderer standSprite;
        
        private void Start()
        {
            player = GetComponent<Player>();
            gun = player.data.weaponHandler.gun;
            block = player.data.block;
            
            block.BlockAction += OnBlock;
        }
        
        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // Every block event toggles the rain, whatever its trigger type.
            if (isActive)
            {
                Deactivate();
            }
            else
            {
                Activate();
            }
        }
        
        private void Activate()
        {
            isActive = true;
            
            if (!hasStoredAttackSpeed)
            {
                // The original value is saved once per activation and the flag is cleared in
                // Deactivate.
                savedAttackSpeed = gun.attackSpeed;
                hasStoredAttackSpeed = true;
            }
            // Update writes this again every frame, so changes other code makes to attackSpeed
            // while the rain is on do not stick. Deactivate then brings back the value saved
            // before activation, dropping those changes.
            gun.attackSpeed = float.MaxValue;
            
            CreateStandVisual();
        }
        
        private void Deactivate()
        {
            isActive = false;
            
            if (hasStoredAttackSpeed)
            {
                gun.attackSpeed = savedAttackSpeed;
                hasStoredAttackSpeed = false;
            }
            
            if (standVisual != null)
            {
                // The stand is a child of the player and must be destroyed explicitly to disappear
                // when the rain stops.
                CardArtManager.DestroySprites(standVisual);
                UnityEngine.Object.Destroy(standVisual);
                standVisual = null;
            }
        }
        
        private void CreateStandVisual()
        {
            standVisual = new GameObject("NovRainStand");
            standVisual.transform.SetParent(transform);
            // 13 units above the player in local space; as a child, it follows the player.
            standVisual.transform.localPosition = new Vector3(0, spawnHeight - 2f, 0);
            standVisual.transform.localScale = Vector3.one * 2f;
            
            standSprite = standVisual.AddComponent<SpriteRenderer>();
            standSprite.sortingOrder = 200;
            
            // When CardArtManager.NovemberRainSprite is null, a generated circle tinted blue is
            // used instead.
            Sprite standSpriteLoaded = CardArtManager.NovemberRainSprite;
            if (standSpriteLoaded != null)
            {
                standSprite.sprite = standSpriteLoaded;
                standSprite.color = new Color(1f, 1f, 1f, 0.7f);
            }
            else
            {
                standSprite.sprite = CreateFallbackSprite();
                standSprite.color = new Color(0.4f, 0.5f, 1f, 0.7f);
            }
            
            GameObject glow = new GameObject("StandGlow");
            glow.transform.SetParent(standVisual.transform);
            glow.transform.localPosition = Vector3.zero;
            // As a child of the stand, which is scaled 2, the 0.32-unit glow ends up four times
            // larger, about 1.3 units.
            glow.transform.localScale = Vector3.one * 2f;
            
            SpriteRenderer glowSr = glow.AddComponent<SpriteRenderer>();
            glowSr.sprite = CreateCircleSprite();
            glowSr.color = new Color(0.4f, 0.6f, 1f, 0.08f);
            glowSr.sortingOrder = 199;
        }
        
        private void Update()
        {
            if (!isActive) return;
            if (player == null || player.data.dead)
            {
                // Death turns the rain off; it does not come back on respawn until the player
                // blocks again.
                Deactivate();
                return;
            }
            
            gun.attackSpeed = float.MaxValue;
            
            if (standVisual != null)
            {
                // Bobs ±0.3 units around the base height, one cycle about every 4.2 s.
                float floatOffset = Mathf.Sin(Time.time * 1.5f) * 0.3f;
                standVisual.transform.localPosition = new Vector3(0, spawnHeight - 2f + floatOffset, 0);
                
                if (standSprite != null)
                {
                    // Stand alpha pulses between 0.6 and 0.8, replacing the 0.7 set at creation.
                    float pulse = 0.7f + Mathf.Sin(Time.time * 2f) * 0.1f;
                    standSprite.color = new Color(standSprite.color.r, standSprite.color.g, standSprite.color.b, pulse);
                }
            }
            
            spawnTimer += Time.deltaTime;
            if (spawnTimer >= spawnInterval)
            {
                // Reset to zero rather than reduced, so time past the interval is dropped.
                spawnTimer = 0f;
                SpawnRainBullet();
            }
        }
        
        private void SpawnRainBullet()
        {
            // Only the x of the disc sample is used, so spawns span -9 to 9 units sideways, denser
            // toward the middle, always 15 units above the player.
            Vector2 randomOffset = UnityEngine.Random.insideUnitCircle * rainRadius;
            Vector3 spawnPos = transform.position + new Vector3(randomOffset.x, spawnHeight, 0);
            
            // A root object, so the player's later movement does not carry it.
            GameObject bullet = new GameObject("RainBullet");
            bullet.transform.position = spawnPos;
            bullet.transform.localScale = Vector3.one * 0.7f;
            
            SpriteRenderer sr = bullet.AddComponent<SpriteRenderer>();
            sr.sprite = CreateBulletSprite();
            sr.color = new Color(0.4f, 0.7f, 1f, 0.9f);
            sr.sortingOrder = 100;
            
            // Glow effect
            GameObject glow = new GameObject("BulletGlow");
            glow.transform.SetParent(bullet.transform);
            glow.transform.localPosition = Vector3.zero;
            glow.transform.localScale = Vector3.one * 2.5f;
            
            SpriteRenderer glowSr = glow.AddComponent<SpriteRenderer>();
            glowSr.sprite = CreateBulletSprite();
            glowSr.color = new Color(0.5f, 0.75f, 1f, 0.25f);
            glowSr.sortingOrder = 99;
            
            // Trail effect
            GameObject trail = new GameObject("Trail");
            trail.transform.SetParent(bullet.transform);
            trail.transform.localPosition = new Vector3(0, 0.5f, 0);
            // Stretched 5 units tall and offset upward, so the trail sits above the bullet.
            trail.transform.localScale = new Vector3(0.5f, 5f, 1f);
            
            SpriteRenderer trailSr = trail.AddComponent<SpriteRenderer>();
            trailSr.sprite = CreateBulletSprite();
            trailSr.color = new Color(0.5f, 0.75f, 1f, 0.35f);
            trailSr.sortingOrder = 98;
            
            // RainBullet takes over after spawn, receiving this player as owner and the 12 damage.
            RainBullet rainBullet = bullet.AddComponent<RainBullet>();
            rainBullet.owner = player;
            rainBullet.damage = bulletDamage;
        }
        
        private void OnDestroy()
        {
            if (block != null)
            {
                block.BlockAction -= OnBlock;
            }
            
            // Restores attackSpeed and removes the stand when the card is removed while the rain
            // is on.
            if (isActive)
            {
                Deactivate();
            }
        }
        
        /// <summary>
        /// 16 px at 100 pixels per unit is 0.16 units, about 0.11 at the bullet's 0.7 scale. Every
        /// bullet builds three new textures, which RainBullet destroys with it.
        /// </summary>
        private Sprite CreateBulletSprite()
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
                    tex.SetPixel(x, y, dist <= radius ? Color.white : Color.clear);
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100);
        }
        
        private Sprite CreateCircleSprite()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size);
            float center = size / 2f;
            float radius = size / 2f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    if (dist <= radius)
                    {
                        // Opaque at the center and clear at the edge, giving the stand its soft
                        // glow.
                        float intensity = 1f - (dist / radius);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, intensity));
                    }
                    else
                    {
                        tex.SetPixel(x, y, Color.clear);
                    }
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100);
        }
        
        private Sprite CreateFallbackSprite()
        {
            // A flat white disc, used only when no loaded stand sprite exists; CreateStandVisual
            // tints it blue.
            int size = 32;
            Texture2D tex = new Texture2D(size, size);
            float center = size / 2f;
            float radius = size / 2f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    tex.SetPixel(x, y, dist <= radius ? Color.white : Color.clear);
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100);
        }
    }
}
