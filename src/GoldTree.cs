/*
 * Grows a tree at its spawn point from scale 0.3 to 3 at 1.5 per second, which takes about 1.8 s,
 * keeps it for 12 s and fades it out over the last 2. Each time the tree grows, both box colliders
 * are resized from the sprite bounds: a thin solid trunk on the tree's own object and a wider
 * trigger on a child. TreeDamageZone on that child passes each player found in the trigger to
 * DamagePlayer, which deals 8 damage with a 0.25-second cooldown per player and skips the owner
 * and dead players. The art comes from CardArtManager.TreeSprite, with a brown-tinted white square
 * when the PNG is missing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JojoCards
{
    // =========================================================
    // GOLDEN TREE GROWER
    // =========================================================

    public class GoldTree : MonoBehaviour
    {
        /// <summary>
        /// This player is never damaged by the tree.
        /// </summary>
        public Player owner;
        private float growSpeed = 1.5f;
        private float maxScale = 3f;
        /// <summary>
        /// Horizontal scale; the vertical scale is always 1.5 times this value.
        /// </summary>
        private float currentScale = 0.3f;
        private float lifetime = 12f;
        private float timer = 0f;
        private float damagePerTick = 8f;
        private float damageCooldown = 0.25f;
        /// <summary>
        /// Seconds left before each player can be hit again; Update removes entries once they reach
        /// zero, so a missing key means the player can be hit.
        /// </summary>
        private Dictionary<Player, float> damageCooldowns = new Dictionary<Player, float>();

        private GameObject treeVisual;
        private SpriteRenderer treeSprite;
        private BoxCollider2D solidCollider;
        private BoxCollider2D damageCollider;

        void Start()
        {
            treeVisual = new GameObject("TreeVisual");
            treeVisual.transform.SetParent(transform);
            // Both possible sprites pivot at the bottom, so the trunk base sits 0.5 above the
            // object's position; UpdateColliders adds the same 0.5.
            treeVisual.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            treeVisual.transform.localScale = new Vector3(currentScale, currentScale * 1.5f, 1f);

            treeSprite = treeVisual.AddComponent<SpriteRenderer>();
            treeSprite.sortingOrder = 5;
            Sprite artSprite = CardArtManager.TreeSprite;
            if (artSprite != null)
            {
                treeSprite.sprite = artSprite;
                // The shared art is drawn untinted, while the fallback relies on its brown tint.
                treeSprite.color = Color.white;
            }
            else
            {
                treeSprite.sprite = CreateFallbackSprite();
                treeSprite.color = new Color(0.35f, 0.2f, 0.08f, 1f);
            }

            // SOLID COLLIDER — thin trunk only at the base
            solidCollider = gameObject.AddComponent<BoxCollider2D>();

            // DAMAGE COLLIDER — wider zone around the trunk
            GameObject damageChild = new GameObject("DamageZone");
            damageChild.transform.SetParent(transform);
            damageChild.transform.localPosition = Vector3.zero;
            damageCollider = damageChild.AddComponent<BoxCollider2D>();
            damageCollider.isTrigger = true;

            // Unity reports 2D trigger contacts only when at least one of the two colliders has a
            // Rigidbody2D; making it kinematic stops it from falling or being pushed.
            Rigidbody2D rb = damageChild.AddComponent<Rigidbody2D>();
            rb.isKinematic = true;

            // Attach damage relay to child
            TreeDamageZone zone = damageChild.AddComponent<TreeDamageZone>();
            // Gives the relay its route back to DamagePlayer.
            zone.tree = this;

            // Sizes both colliders for the starting scale of 0.3.
            UpdateColliders();
        }

        /// <summary>
        /// Example with the 32-pixel fallback at 100 ppu (0.32 × 0.32 bounds) and scale 3: w =
        /// 0.96, h = 1.44, trunkH = 0.864 and yOffset = 0.932, giving a solid box of 0.288 × 0.864
        /// and a damage box of 0.576 × 1.164. The sway rotation is not applied to either box.
        /// </summary>
        void UpdateColliders()
        {
            if (treeSprite == null || treeSprite.sprite == null) return;

            Bounds spriteBounds = treeSprite.sprite.bounds;
            float w = spriteBounds.size.x * currentScale;
            float h = spriteBounds.size.y * currentScale * 1.5f;

            // Trunk height = bottom 60% of tree
            float trunkH = h * 0.6f;
            // Offset so collider sits at the base
            float yOffset = (trunkH / 2f) + 0.5f;

            // Solid collider — just the trunk, thin
            if (solidCollider != null)
            {
                solidCollider.size = new Vector2(w * 0.3f, trunkH);
                solidCollider.offset = new Vector2(0f, yOffset);
            }

            // Damage zone — slightly taller and wider than the trunk
            if (damageCollider != null)
            {
                damageCollider.size = new Vector2(w * 0.6f, trunkH + 0.3f);
                damageCollider.offset = new Vector2(0f, yOffset);
            }
        }

        void Update()
        {
            timer += Time.deltaTime;

            // Colliders are resized only while the tree is growing and stay fixed once it reaches
            // maxScale.
            if (currentScale < maxScale)
            {
                currentScale += growSpeed * Time.deltaTime;
                currentScale = Mathf.Min(currentScale, maxScale);
                treeVisual.transform.localScale = new Vector3(currentScale, currentScale * 1.5f, 1f);
                UpdateColliders();
            }

            float sway = Mathf.Sin(timer * 1.5f) * 0.02f;
            // Sways by at most ±0.2 degrees.
            treeVisual.transform.localRotation = Quaternion.Euler(0f, 0f, sway * 10f);

            if (timer >= lifetime)
            {
                Destroy(gameObject);
            }
            else if (timer > lifetime - 2f)
            {
                // Alpha falls linearly from 1 to 0 over the last 2 s; at timer 11 it is 0.5.
                float fade = (lifetime - timer) / 2f;
                treeSprite.color = new Color(treeSprite.color.r, treeSprite.color.g, treeSprite.color.b, fade);
            }

            // Tick down damage cooldowns
            List<Player> expired = new List<Player>();
            // Iterates over a copy because writing to a Dictionary while enumerating it throws;
            // expired keys are removed afterwards.
            foreach (var kvp in new Dictionary<Player, float>(damageCooldowns))
            {
                damageCooldowns[kvp.Key] -= Time.deltaTime;
                if (damageCooldowns[kvp.Key] <= 0f)
                    expired.Add(kvp.Key);
            }
            foreach (var p in expired) damageCooldowns.Remove(p);
        }

        public void DamagePlayer(Player target)
        {
            if (target == owner) return;
            if (target.data.dead) return;
            // A player with a positive cooldown is skipped, so a player standing in the zone takes
            // about four hits a second.
            if (damageCooldowns.ContainsKey(target) && damageCooldowns[target] > 0f) return;

            target.data.healthHandler.CallTakeDamage(
                damagePerTick * Vector2.up,
                transform.position,
                null, null, true);

            // Starts or restarts this player's cooldown at 0.25 s.
            damageCooldowns[target] = damageCooldown;
        }

        void OnDestroy()
        {
            // Frees the fallback sprite; the shared tree art is skipped by the helper.
            CardArtManager.DestroySprites(gameObject);
        }

        /// <summary>
        /// Plain white so the renderer's colour sets the tint; the bottom pivot matches the shared
        /// tree art so the collider offsets line up either way.
        /// </summary>
        private Sprite CreateFallbackSprite()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    tex.SetPixel(x, y, Color.white);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0f), 100f);
        }
    }

    // Damage relay — attached to the child collider
    public class TreeDamageZone : MonoBehaviour
    {
        /// <summary>
        /// Assigned by GoldTree.Start.
        /// </summary>
        public GoldTree tree;

        // Fires every frame for as long as something is inside the collider
        void OnTriggerStay2D(Collider2D other)
        {
            // Null if the link was never set or the tree is already destroyed.
            if (tree == null) return;

            // Try to find Player directly on the collider object
            Player target = other.GetComponent<Player>();

            // If not found, try from the root of the hierarchy
            if (target == null)
            {
                // Falls back to the hierarchy root, where the Player sits when a child collider is
                // what entered.
                target = other.transform.root.GetComponent<Player>();
            }

            if (target != null)
            {
                // Owner, death and cooldown checks all happen inside DamagePlayer.
                tree.DamagePlayer(target);
            }
        }
    }
}
