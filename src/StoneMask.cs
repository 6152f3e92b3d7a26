/*
 * Implements a card that raises maximum health by 70% and gives the holder's shots a
 * proximity-based lifesteal. OnAddCard scales health and attaches StoneMaskEffect, which
 * subscribes to the gun's shot event and tags each new projectile with a StoneMaskBullet. When a
 * tagged projectile is destroyed within 2 units of a living enemy, the owner heals and a
 * LifestealVisual drop flies from the enemy to the owner. The effect also keeps a faint, pulsing
 * red aura parented to the player.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using UnboundLib.GameModes;

namespace JojoCards
{
    public class StoneMask : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.DestructiveRed;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Example: 100 max health becomes 170. Current health is then set to the new maximum,
            // so taking the card also fully heals.
            data.MaxHealth *= 1.7f;
            data.health = data.MaxHealth;
            
            player.gameObject.AddComponent<StoneMaskEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Destroying the effect runs its OnDestroy, which unsubscribes from the gun and
            // removes the aura.
            StoneMaskEffect effect = player.gameObject.GetComponent<StoneMaskEffect>();
            if (effect) Destroy(effect);
        }

        protected override string GetTitle() { return "Stone Mask"; }
        protected override string GetDescription() { return "Become a vampire! Steal life from enemies. Weak to any Hamon!"; }
        protected override GameObject GetCardArt() { return CardArtManager.StoneMaskArt; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Health", amount = "+70%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Lifesteal", amount = "On Hit", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Any Hamon", amount = "2x DMG Taken", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    public class StoneMaskEffect : MonoBehaviour
    {
        private Player player;
        private Gun gun;
        private float lifestealAmount = 20f;
        private GameObject auraVisual;

        /// <summary>
        /// Start needs a Player component on the same object and weaponHandler.gun already set.
        /// OnDestroy undoes the subscription made here.
        /// </summary>
        private void Start()
        {
            player = GetComponent<Player>();
            gun = player.data.weaponHandler.gun;
            gun.ShootPojectileAction += OnShoot;
            
            CreateVampireAura();
        }

        /// <summary>
        /// Runs for every projectile the gun fires while this effect exists. Each projectile gets
        /// its own StoneMaskBullet carrying the fixed 20-point heal.
        /// </summary>
        private void OnShoot(GameObject projectile)
        {
            StoneMaskBullet smb = projectile.AddComponent<StoneMaskBullet>();
            smb.owner = player;
            smb.healAmount = lifestealAmount;
        }

        /// <summary>
        /// The aura is a child of the player, so it follows movement. sortingOrder -1 and alpha
        /// 0.06 keep it faint and behind sprites with a higher sorting order.
        /// </summary>
        private void CreateVampireAura()
        {
            auraVisual = new GameObject("VampireAura");
            auraVisual.transform.SetParent(player.transform);
            auraVisual.transform.localPosition = Vector3.zero;
            auraVisual.transform.localScale = Vector3.one * 1.5f;
            
            SpriteRenderer sr = auraVisual.AddComponent<SpriteRenderer>();
            sr.sprite = CreateCircleSprite();
            sr.color = new Color(0.5f, 0f, 0f, 0.06f);
            sr.sortingOrder = -1;
        }

        private void Update()
        {
            if (auraVisual != null)
            {
                // Pulses between scale 1.3 and 1.7, one cycle every π seconds.
                float scale = 1.5f + Mathf.Sin(Time.time * 2f) * 0.2f;
                auraVisual.transform.localScale = Vector3.one * scale;
            }
        }

        /// <summary>
        /// Unsubscribing stops later shots from being tagged once the card is removed. The aura is
        /// destroyed explicitly because it is a separate child object.
        /// </summary>
        private void OnDestroy()
        {
            if (gun != null)
                gun.ShootPojectileAction -= OnShoot;
            if (auraVisual != null)
            {
                CardArtManager.DestroySprites(auraVisual);
                Destroy(auraVisual);
            }
        }

        /// <summary>
        /// A soft disc whose alpha falls linearly from 1 at the centre to 0 at a radius of 16
        /// pixels, so the aura fades toward its edge.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
            int res = 32;
            Texture2D tex = new Texture2D(res, res);
            float center = res / 2f;
            float radius = res / 2f;
            
            for (int y = 0; y < res; y++)
            {
                for (int x = 0; x < res; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    if (dist <= radius)
                    {
                        float alpha = 1f - (dist / radius);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                    }
                    else
                    {
                        tex.SetPixel(x, y, Color.clear);
                    }
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, res, res), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    public class StoneMaskBullet : MonoBehaviour
    {
        public Player owner;
        public float healAmount;
        private bool hasHealed;

        /// <summary>
        /// Lifesteal is decided when the projectile object is destroyed, not on a damage event. The
        /// nearest living non-owner within 2 units of where the projectile ended counts as the one
        /// hit. hasHealed prevents a second heal, and a null owner skips everything.
        /// </summary>
        private void OnDestroy()
        {
            if (hasHealed || owner == null) return;
            hasHealed = true;

            float closestDist = 2f;
            Player closestEnemy = null;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p != owner && !p.data.dead)
                {
                    float dist = Vector2.Distance(p.transform.position, transform.position);
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        closestEnemy = p;
                    }
                }
            }

            if (closestEnemy != null)
            {
                // The heal is skipped at full health, but the visual still plays. For example, a
                // hit at 1.5 units with the owner at 150/170 heals 20.
                if (owner.data.health < owner.data.MaxHealth)
                {
                    owner.data.healthHandler.Heal(healAmount);
                }
                SpawnLifestealVisual(closestEnemy.transform.position, owner.transform.position);
            }
        }

        private void SpawnLifestealVisual(Vector3 from, Vector3 to)
        {
            GameObject visual = new GameObject("LifestealVisual");
            visual.transform.position = from;
            // target is set right after AddComponent and before the component's Start runs, so
            // Start records the enemy's position as startPos.
            LifestealVisual lv = visual.AddComponent<LifestealVisual>();
            lv.target = to;
        }
    }

    public class LifestealVisual : MonoBehaviour
    {
        public Vector3 target;
        private float timer;
        private float duration = 0.3f;
        private SpriteRenderer sr;
        private Vector3 startPos;

        private void Start()
        {
            startPos = transform.position;
            sr = gameObject.AddComponent<SpriteRenderer>();
            sr.sprite = CreateCircleSprite();
            sr.color = new Color(0.8f, 0f, 0f, 0.6f);
            sr.sortingOrder = 150;
            transform.localScale = Vector3.one * 0.3f;
        }

        /// <summary>
        /// Moves from the enemy's position to where the owner stood at the hit over 0.3 s,
        /// shrinking from scale 0.3 to 0.1 and fading out.
        /// </summary>
        private void Update()
        {
            timer += Time.deltaTime;
            float progress = timer / duration;
            transform.position = Vector3.Lerp(startPos, target, progress);
            sr.color = new Color(0.8f, 0f, 0f, 0.6f * (1f - progress));
            transform.localScale = Vector3.one * (0.3f - 0.2f * progress);
            if (timer >= duration) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }

        private Sprite CreateCircleSprite()
        {
            int res = 16;
            Texture2D tex = new Texture2D(res, res);
            float center = res / 2f;
            float radius = res / 2f;
            
            for (int y = 0; y < res; y++)
            {
                for (int x = 0; x < res; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    tex.SetPixel(x, y, dist <= radius ? Color.white : Color.clear);
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, res, res), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
