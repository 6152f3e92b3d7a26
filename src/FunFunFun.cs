/*
 * Gives a player a card that, on block, takes over a living player standing below them for five
 * seconds. FunFunFunEffect hooks the block event; if no control is running, FindEnemyBelow picks
 * the closest other living player more than 2 units lower and less than 8 units to the side.
 * StartControl disables that player's GeneralInput, saves and zeroes the owner's movement and
 * gravity, and spawns the visuals. While control lasts, Update, LateUpdate and FixedUpdate each
 * pin the owner to the saved position and write this machine's keyboard direction into the
 * controlled player's input. StopControl runs on timeout, death or destruction, restores the saved
 * values and removes the visuals.
 */
using System;
using TMPro;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    /// <summary>
    /// Card definition; the numbers in GetStats are display text only, and the five-second length
    /// comes from controlDuration in FunFunFunEffect.
    /// </summary>
    public class FunFunFun : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Single copy only, so OnRemoveCard's one GetComponent lookup finds the effect this
            // card added.
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.ColdBlue;
        }

        /// <summary>
        /// Adds 10 to block cdAdd, then attaches the effect that does the control.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            block.cdAdd += 10f;
            player.gameObject.AddComponent<FunFunFunEffect>();
        }

        /// <summary>
        /// Undoes the block cooldown change and destroys the effect. The effect's OnDestroy ends
        /// any control in progress, so the other player gets their input back.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            block.cdAdd -= 10f;
            FunFunFunEffect effect = player.gameObject.GetComponent<FunFunFunEffect>();
            if (effect)
            {
                UnityEngine.Object.Destroy(effect);
            }
        }

        protected override string GetTitle() => "Fun Fun Fun";
        protected override string GetDescription() => "Block while above an enemy to control them for 5 seconds! You freeze in place while controlling.";
        protected override GameObject GetCardArt() => null;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Block Above Enemy", amount = "Control Them", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Control Duration", amount = "5 Seconds", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "While Controlling", amount = "You're Frozen", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    /// <summary>
    /// Per-player component that Start expects on the Player's own GameObject. isControlling gates
    /// every per-frame method, and the saved fields only hold meaningful values between
    /// StartControl and StopControl.
    /// </summary>
    public class FunFunFunEffect : MonoBehaviour
    {
        private Player player;
        private Block block;
        private float controlDuration = 5.0f;
        
        /// <summary>
        /// True from StartControl until StopControl. OnBlock ignores blocks while it is set, so a
        /// running control cannot be restarted or stacked.
        /// </summary>
        private bool isControlling;
        private float controlTimer;
        private Player controlledEnemy;
        
        /// <summary>
        /// Values saved in StartControl and written back in StopControl.
        /// </summary>
        private Vector3 frozenPosition;
        private Rigidbody2D ownerRb;
        private float savedOwnerMoveSpeed;
        private float savedOwnerGravity;
        private float savedOwnerGravityScale;
        private float savedOwnerAttackSpeed;
        
        private GeneralInput enemyInput;
        
        private GameObject standVisual;
        private GameObject markVisual;

        void Start()
        {
            player = GetComponent<Player>();
            block = player.data.block;
            // The body is looked up on the player, then on its children. Without one, the position
            // is still pinned, but velocity and gravity scale are left alone.
            ownerRb = player.GetComponent<Rigidbody2D>();
            if (ownerRb == null)
                ownerRb = player.GetComponentInChildren<Rigidbody2D>();

            block.BlockAction += OnBlock;
        }

        void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            if (isControlling) return;
            
            Player target = FindEnemyBelow();
            if (target != null)
            {
                StartControl(target);
            }
        }

        /// <summary>
        /// Any other living player counts; there is no team check. A candidate must be more than 2
        /// units below and less than 8 units to the side, and the closest by straight-line distance
        /// wins. With the owner at (0,5), a player at (3,0) qualifies at about 5.83, while one at
        /// (0,4) is only 1 below and is skipped. Returns null when no player qualifies.
        /// </summary>
        Player FindEnemyBelow()
        {
            Player closestEnemy = null;
            float closestDist = float.MaxValue;
            
            foreach (var p in PlayerManager.instance.players)
            {
                if (p == player || p.data.dead) continue;
                
                float verticalDist = player.transform.position.y - p.transform.position.y;
                float horizontalDist = Mathf.Abs(player.transform.position.x - p.transform.position.x);
                
                if (verticalDist > 2f && horizontalDist < 8f)
                {
                    float dist = Vector2.Distance(player.transform.position, p.transform.position);
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        closestEnemy = p;
                    }
                }
            }
            
            return closestEnemy;
        }

        void StartControl(Player target)
        {
            isControlling = true;
            controlTimer = 0f;
            controlledEnemy = target;
            
            // Disabling the victim's GeneralInput keeps their own controls from overwriting the
            // direction written each frame; if none is found, nothing is disabled.
            enemyInput = controlledEnemy.GetComponent<GeneralInput>();
            if (enemyInput == null)
                enemyInput = controlledEnemy.GetComponentInChildren<GeneralInput>();
            
            if (enemyInput != null)
                enemyInput.enabled = false;
            
            frozenPosition = player.transform.position;
            // The owner's stats are saved before they are zeroed. Attack speed is set to
            // float.MaxValue for the freeze and restored from the saved value in StopControl.
            savedOwnerMoveSpeed = player.data.stats.movementSpeed;
            savedOwnerGravity = player.data.stats.gravity;
            savedOwnerAttackSpeed = player.data.weaponHandler.gun.attackSpeed;
            
            player.data.stats.movementSpeed = 0f;
            player.data.stats.gravity = 0f;
            player.data.weaponHandler.gun.attackSpeed = float.MaxValue;
            
            if (ownerRb != null)
            {
                savedOwnerGravityScale = ownerRb.gravityScale;
                // gravityScale is saved only when a body exists, matching the same check in
                // StopControl.
                ownerRb.velocity = Vector2.zero;
                ownerRb.gravityScale = 0f;
            }
            
            CreateStandVisual();
            CreateMarkVisual();
            ShowAnnouncement();
        }

        /// <summary>
        /// The stand is a child placed 2.5 units above the owner, so it moves with them. It uses
        /// CardArtManager.FunFunFunSprite when that is set, otherwise a soft lilac circle.
        /// </summary>
        private void CreateStandVisual()
        {
            standVisual = new GameObject("FunFunFunStand");
            standVisual.transform.SetParent(player.transform);
            standVisual.transform.localPosition = new Vector3(0f, 2.5f, 0f);
            standVisual.transform.localScale = Vector3.one * 1.2f;

            SpriteRenderer sr = standVisual.AddComponent<SpriteRenderer>();
            sr.sortingOrder = 200;
            
            Sprite funSprite = CardArtManager.FunFunFunSprite;
            if (funSprite != null)
            {
                sr.sprite = funSprite;
                sr.color = new Color(1f, 1f, 1f, 0.7f);
            }
            else
            {
                sr.sprite = CreateCircleSprite();
                sr.color = new Color(0.8f, 0.7f, 1f, 0.7f);
            }

            // A faint glow at twice the stand's scale, drawn just behind it at order 199.
            GameObject glow = new GameObject("Glow");
            glow.transform.SetParent(standVisual.transform);
            glow.transform.localPosition = Vector3.zero;
            glow.transform.localScale = Vector3.one * 2f;
            SpriteRenderer glowSr = glow.AddComponent<SpriteRenderer>();
            glowSr.sprite = CreateCircleSprite();
            glowSr.color = new Color(0.8f, 0.7f, 1f, 0.08f);
            glowSr.sortingOrder = 199;
        }

        /// <summary>
        /// Parented to the controlled player, so the mark follows them, and order 500 draws it
        /// above the stand. Falls back to a red circle when CardArtManager.FunFunFunMark is null.
        /// </summary>
        private void CreateMarkVisual()
        {
            markVisual = new GameObject("FunFunFunMark");
            markVisual.transform.SetParent(controlledEnemy.transform);
            markVisual.transform.localPosition = new Vector3(0f, 0.2f, 0f);
            markVisual.transform.localScale = Vector3.one * 0.3f;

            SpriteRenderer sr = markVisual.AddComponent<SpriteRenderer>();
            sr.sortingOrder = 500;
            
            Sprite markSprite = CardArtManager.FunFunFunMark;
            if (markSprite != null)
            {
                sr.sprite = markSprite;
                sr.color = new Color(1f, 1f, 1f, 0.9f);
            }
            else
            {
                sr.sprite = CreateCircleSprite();
                sr.color = new Color(1f, 0.2f, 0.2f, 0.9f);
            }
        }

        /// <summary>
        /// A separate, unparented object placed 2 units above the owner. FFFAnnouncement moves,
        /// fades and destroys it on its own, and StopControl does not touch it.
        /// </summary>
        void ShowAnnouncement()
        {
            GameObject announceObj = new GameObject("FFFAnnounce");
            announceObj.transform.position = player.transform.position + Vector3.up * 2f;

            GameObject bgObj = new GameObject("BG");
            bgObj.transform.SetParent(announceObj.transform);
            bgObj.transform.localPosition = Vector3.zero;
            bgObj.transform.localScale = new Vector3(4f, 0.6f, 1f);
            SpriteRenderer bgSr = bgObj.AddComponent<SpriteRenderer>();
            bgSr.sprite = CreateSquareSprite();
            bgSr.color = new Color(0.5f, 0.4f, 0.6f, 0.7f);
            bgSr.sortingOrder = 299;

            GameObject txtObj = new GameObject("Text");
            txtObj.transform.SetParent(announceObj.transform);
            txtObj.transform.localPosition = Vector3.zero;
            TextMeshPro txt = txtObj.AddComponent<TextMeshPro>();
            txt.text = "FUN FUN FUN!";
            txt.fontSize = 4f;
            txt.alignment = TextAlignmentOptions.Center;
            txt.color = new Color(0.9f, 0.85f, 1f, 1f);
            // Text at order 300 draws over the background at order 299.
            txt.sortingOrder = 300;

            announceObj.AddComponent<FFFAnnouncement>();
        }

        /// <summary>
        /// Reverses StartControl: it re-enables and forgets the victim's input, writes back the
        /// owner's saved stats and gravity scale, clears velocity so no motion carries over, and
        /// removes both visuals.
        /// </summary>
        void StopControl()
        {
            isControlling = false;
            
            if (enemyInput != null)
            {
                enemyInput.enabled = true;
                enemyInput = null;
            }
            
            controlledEnemy = null;
            
            player.data.stats.movementSpeed = savedOwnerMoveSpeed;
            player.data.stats.gravity = savedOwnerGravity;
            player.data.weaponHandler.gun.attackSpeed = savedOwnerAttackSpeed;
            
            if (ownerRb != null)
            {
                ownerRb.gravityScale = savedOwnerGravityScale;
                ownerRb.velocity = Vector2.zero;
            }
            
            if (standVisual != null)
            {
                CardArtManager.DestroySprites(standVisual);
                UnityEngine.Object.Destroy(standVisual);
                standVisual = null;
            }
            
            if (markVisual != null)
            {
                CardArtManager.DestroySprites(markVisual);
                UnityEngine.Object.Destroy(markVisual);
                markVisual = null;
            }
        }

        /// <summary>
        /// Reads this machine's keyboard and raw axes. WASD or arrow keys give x of -1 or +1,
        /// holding both sides cancels to 0, and W, Up or Space set y to 1. A raw axis beyond 0.1
        /// replaces the key value on that axis; for example, Horizontal -0.5 with D held gives x of
        /// -0.5. Both results are clamped to [-1, 1].
        /// </summary>
        private Vector2 GetKeyboardInput()
        {
            Vector2 dir = Vector2.zero;
            
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
                dir.x -= 1f;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
                dir.x += 1f;
            
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.Space))
                dir.y = 1f;
            
            float axisH = Input.GetAxisRaw("Horizontal");
            if (Mathf.Abs(axisH) > 0.1f) dir.x = axisH;
            
            float axisV = Input.GetAxisRaw("Vertical");
            if (Mathf.Abs(axisV) > 0.1f) dir.y = axisV;
            
            return new Vector2(
                Mathf.Clamp(dir.x, -1f, 1f),
                Mathf.Clamp(dir.y, -1f, 1f)
            );
        }

        void Update()
        {
            if (!isControlling) return;
            
            // Ends control early if either player is gone or dead, before anything is written to
            // them.
            if (player == null || player.data.dead || controlledEnemy == null || controlledEnemy.data.dead)
            {
                StopControl();
                return;
            }
            
            controlTimer += Time.deltaTime;
            // Position, movement speed and gravity are re-applied every frame, not just once, so
            // changes made by other code during control are overwritten.
            player.transform.position = frozenPosition;
            player.data.stats.movementSpeed = 0f;
            player.data.stats.gravity = 0f;
            
            if (ownerRb != null)
            {
                ownerRb.velocity = Vector2.zero;
                ownerRb.angularVelocity = 0f;
                ownerRb.gravityScale = 0f;
            }
            
            // This drives the controlled player's movement direction; LateUpdate and FixedUpdate
            // write it again.
            controlledEnemy.data.input.direction = GetKeyboardInput();
            
            if (standVisual != null)
            {
                // The bounce moves the stand between 2.35 and 2.65 units high, and its alpha
                // swings between 0.6 and 0.8.
                float bounce = Mathf.Sin(controlTimer * 2f) * 0.15f;
                standVisual.transform.localPosition = new Vector3(0f, 2.5f + bounce, 0f);
                
                SpriteRenderer sr = standVisual.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    float alpha = 0.7f + Mathf.Sin(controlTimer * 3f) * 0.1f;
                    sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, alpha);
                }
            }
            
            if (markVisual != null)
            {
                // The mark's scale pulses between 0.27 and 0.33, and its alpha swings between 0.8
                // and 1.0.
                float scale = 0.3f + Mathf.Sin(controlTimer * 4f) * 0.03f;
                markVisual.transform.localScale = Vector3.one * scale;
                
                SpriteRenderer sr = markVisual.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    float alpha = 0.9f + Mathf.Sin(controlTimer * 5f) * 0.1f;
                    sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, alpha);
                }
            }
            
            // controlTimer grows by deltaTime, so control ends on the first frame it reaches 5
            // seconds.
            if (controlTimer >= controlDuration)
            {
                StopControl();
            }
        }

        /// <summary>
        /// Repeats the pin and the input write after the frame's Update calls, so anything that
        /// moved the owner or set the direction in between is overwritten.
        /// </summary>
        void LateUpdate()
        {
            if (!isControlling) return;
            
            player.transform.position = frozenPosition;
            if (ownerRb != null)
            {
                ownerRb.velocity = Vector2.zero;
                ownerRb.angularVelocity = 0f;
            }
            
            if (controlledEnemy != null)
            {
                controlledEnemy.data.input.direction = GetKeyboardInput();
            }
        }

        /// <summary>
        /// The same pin and input write at each physics step, which may run zero or several times
        /// in a frame.
        /// </summary>
        void FixedUpdate()
        {
            if (!isControlling) return;
            
            player.transform.position = frozenPosition;
            if (ownerRb != null)
            {
                ownerRb.velocity = Vector2.zero;
                ownerRb.angularVelocity = 0f;
            }
            
            if (controlledEnemy != null)
            {
                controlledEnemy.data.input.direction = GetKeyboardInput();
            }
        }

        /// <summary>
        /// Unhooks the block handler and, if control is still running, ends it so the victim's
        /// input and the owner's stats are restored.
        /// </summary>
        void OnDestroy()
        {
            if (block != null)
            {
                block.BlockAction -= OnBlock;
            }
            
            if (isControlling)
            {
                StopControl();
            }
        }

        /// <summary>
        /// Unlike the bomb sprite in EchoesEffect, alpha falls off linearly from 1 at the centre to
        /// 0 at radius 16, so a pixel 8 away has alpha 0.5. A new texture is built on each call.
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
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, 1f - (dist / radius)));
                    }
                    else
                    {
                        tex.SetPixel(x, y, Color.clear);
                    }
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// A plain 16 by 16 white square, 0.16 units across at 100 pixels per unit; the background
        /// scale of (4, 0.6) makes it about 0.64 by 0.096 units.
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
    /// Runs the announcement for 2 seconds: it drifts up, pulses and fades, then destroys itself.
    /// </summary>
    public class FFFAnnouncement : MonoBehaviour
    {
        private float timer = 0f;
        private float duration = 2f;

        void Update()
        {
            timer += Time.deltaTime;
            // Rises at 0.3 units per second, about 0.6 units over its life, while its scale pulses
            // between 0.95 and 1.05.
            transform.position += Vector3.up * 0.3f * Time.deltaTime;
            
            transform.localScale = Vector3.one * (1f + Mathf.Sin(timer * 5f) * 0.05f);
            
            // Fading starts at 60% of duration (1.2 seconds) and runs over the last 0.8 seconds,
            // so at 1.6 seconds alpha is 0.5. Sprites are capped at alpha times 0.7 through Min so
            // they never brighten, while the text alpha is set directly.
            if (timer > duration * 0.6f)
            {
                float alpha = Mathf.Lerp(1f, 0f, (timer - duration * 0.6f) / (duration * 0.4f));
                foreach (var sr in GetComponentsInChildren<SpriteRenderer>())
                {
                    Color c = sr.color;
                    c.a = Mathf.Min(c.a, alpha * 0.7f);
                    sr.color = c;
                }
                foreach (var tmp in GetComponentsInChildren<TMPro.TextMeshPro>())
                {
                    Color c = tmp.color;
                    c.a = alpha;
                    tmp.color = c;
                }
            }
            
            if (timer >= duration)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Runs when the two-second timer destroys the object, handing it to
        /// CardArtManager.DestroySprites, as BombBehavior does.
        /// </summary>
        void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
