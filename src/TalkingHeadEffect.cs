/*
 * Blocking makes every other living player's sideways controls run backwards for five seconds and
 * shows a floating banner above the blocker. TalkingHeadEffect listens to its player's
 * Block.BlockAction from Start until OnDestroy. Each block replaces any ReversedControls on the
 * other players with a fresh one, which restarts the five seconds. ReversedControls keeps
 * movementSpeed negative and pulses an aura, then restores the speed and removes itself on timeout
 * or death. TalkingHeadAnnouncement lifts, fades and destroys the banner after two seconds.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using TMPro;

namespace JojoCards
{
    public class TalkingHeadEffect : MonoBehaviour
    {
        private Player player;
        private Block block;

        private void Start()
        {
            player = GetComponent<Player>();
            block = player.data.block;
            block.BlockAction += OnBlock;
        }

        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p != player && !p.data.dead)
                {
                    ReversedControls existing = p.GetComponent<ReversedControls>();
                    // The old effect is replaced rather than extended so the timer starts from
                    // zero. Destroy is deferred, so the old effect's clean-up may make the speed
                    // positive after the new one has started; the new one's Update turns it
                    // negative again.
                    if (existing != null) Destroy(existing);
                    
                    p.gameObject.AddComponent<ReversedControls>().duration = 5f;
                }
            }
            ShowAnnouncement();
        }

        private void ShowAnnouncement()
        {
            GameObject announce = new GameObject("TalkingHeadAnnounce");
            announce.transform.position = player.transform.position + Vector3.up * 2.5f;

            GameObject bg = new GameObject("BG");
            bg.transform.SetParent(announce.transform);
            bg.transform.localPosition = Vector3.zero;
            // The 16-pixel square is 0.16 units at 100 pixels per unit, so this scale gives a 0.72
            // by 0.096 unit strip drawn one order below the text.
            bg.transform.localScale = new Vector3(4.5f, 0.6f, 1f);
            
            SpriteRenderer bgSr = bg.AddComponent<SpriteRenderer>();
            bgSr.sprite = CreateSquareSprite();
            bgSr.color = new Color(0.6f, 0.25f, 0.3f, 0.8f);
            bgSr.sortingOrder = 299;

            GameObject textObj = new GameObject("Text");
            textObj.transform.SetParent(announce.transform);
            textObj.transform.localPosition = Vector3.zero;
            
            TextMeshPro tmp = textObj.AddComponent<TextMeshPro>();
            tmp.text = "TALKING HEAD!";
            tmp.fontSize = 5f;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = new Color(1f, 0.6f, 0.5f, 1f);
            tmp.sortingOrder = 300;

            announce.AddComponent<TalkingHeadAnnouncement>();
        }

        private void OnDestroy()
        {
            if (block != null)
                block.BlockAction -= OnBlock;
        }

        private Sprite CreateSquareSprite()
        {
            int res = 16;
            Texture2D tex = new Texture2D(res, res);
            for (int y = 0; y < res; y++)
            {
                for (int x = 0; x < res; x++)
                {
                    tex.SetPixel(x, y, Color.white);
                }
            }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, res, res), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    public class ReversedControls : MonoBehaviour
    {
        public float duration = 5f;
        private float timer;
        private Player player;
        private float originalMoveSpeed;
        /// <summary>
        /// Stays false until Start has changed the speed, so a CleanUp before then leaves the speed
        /// alone. It is cleared after the first restore.
        /// </summary>
        private bool saved;
        private GameObject visualObj;
        private SpriteRenderer auraSr;

        private void Start()
        {
            player = GetComponent<Player>();
            originalMoveSpeed = player.data.stats.movementSpeed;
            // Abs before negating keeps the result negative even if the speed already was. The
            // shown movement step multiplies the stick's x by this value, so pressing right moves
            // the player left.
            player.data.stats.movementSpeed = -Mathf.Abs(originalMoveSpeed);
            saved = true;
            
            CreateVisual();
        }

        private void CreateVisual()
        {
            visualObj = new GameObject("ReversedAura");
            visualObj.transform.SetParent(player.transform);
            visualObj.transform.localPosition = Vector3.zero;
            visualObj.transform.localScale = Vector3.one * 1.5f;
            
            auraSr = visualObj.AddComponent<SpriteRenderer>();
            auraSr.sprite = CreateCircleSprite();
            auraSr.color = new Color(1f, 0.5f, 0.4f, 0.1f);
            auraSr.sortingOrder = -1;
        }

        private void Update()
        {
            if (player == null || player.data.dead)
            {
                CleanUp();
                Destroy(this);
                return;
            }
            
            timer += Time.deltaTime;
            
            // Anything that makes the speed positive during the effect, such as another
            // ReversedControls' clean-up, is undone on the next frame.
            if (player.data.stats.movementSpeed > 0)
            {
                originalMoveSpeed = player.data.stats.movementSpeed;
                player.data.stats.movementSpeed = -Mathf.Abs(originalMoveSpeed);
            }
            
            if (auraSr != null)
            {
                // The aura swells between scale 1.3 and 1.7 about every 2.1 seconds and flickers
                // between alpha 0.06 and 0.14.
                float scale = 1.5f + Mathf.Sin(timer * 3f) * 0.2f;
                visualObj.transform.localScale = Vector3.one * scale;
                
                float alpha = 0.1f + Mathf.Sin(timer * 4f) * 0.04f;
                auraSr.color = new Color(1f, 0.5f, 0.4f, alpha);
            }
            
            if (timer >= duration)
            {
                CleanUp();
                Destroy(this);
            }
        }

        private void CleanUp()
        {
            if (saved && player != null)
            {
                // Restores the absolute value of the current speed, not the stored one, so a speed
                // of -1.5 at the end becomes 1.5.
                player.data.stats.movementSpeed = Mathf.Abs(player.data.stats.movementSpeed);
                saved = false;
            }
            if (visualObj != null)
            {
                CardArtManager.DestroySprites(visualObj);
                Destroy(visualObj);
            }
        }
        
        private void OnDestroy()
        {
            // This repeats the CleanUp already called from Update; the cleared saved flag turns
            // the second speed restore into a no-op.
            CleanUp();
        }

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
                    // Alpha falls from 1 at the centre to 0 at a radius of 16 pixels, for example
                    // 0.5 at 8 pixels out, giving a soft disc 0.32 units wide before scaling.
                    tex.SetPixel(x, y, dist <= radius ? new Color(1f, 1f, 1f, 1f - (dist / radius)) : Color.clear);
                }
            }
            
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, res, res), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    public class TalkingHeadAnnouncement : MonoBehaviour
    {
        private float timer;
        private float duration = 2f;

        private void Update()
        {
            timer += Time.deltaTime;
            transform.position += Vector3.up * 0.3f * Time.deltaTime;
            transform.localScale = Vector3.one * (1f + Mathf.Sin(timer * 5f) * 0.05f);
            
            if (timer > duration * 0.6f)
            {
                // Fading starts at 60 percent of the duration (1.2 seconds) and reaches 0 at 2
                // seconds; at 1.6 seconds alpha is 0.5.
                float alpha = Mathf.Lerp(1f, 0f, (timer - duration * 0.6f) / (duration * 0.4f));
                foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
                {
                    Color c = sr.color;
                    // Sprite alpha is only ever lowered, capped at alpha × 0.8. The background
                    // starts at 0.8, so its fade begins without a jump.
                    c.a = Mathf.Min(c.a, alpha * 0.8f);
                    sr.color = c;
                }
                foreach (TextMeshPro tmp in GetComponentsInChildren<TextMeshPro>())
                {
                    Color c = tmp.color;
                    c.a = alpha;
                    tmp.color = c;
                }
            }
            
            if (timer >= duration) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
