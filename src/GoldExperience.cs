/*
 * Gives a player a card that lengthens the block cooldown and attaches an effect component, which
 * turns blocks into trees and the first shot of each clip into a snake. The component hooks the
 * gun's projectile event and the block event in Start, and unhooks them in OnDestroy. Each block
 * casts a ray down from the player and plants a tree at the closest valid ground hit, keeping at
 * most three trees. After a snake fires, no other snake fires until the ammo count read each frame
 * goes up again. Removing the card reverses the cooldown and destroys the component, which also
 * destroys its trees.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace JojoCards
{
    public class GoldExperience : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            cardInfo.colorTheme = CardThemeColor.CardThemeColorType.FirepowerYellow;
            // This stat is set during card setup rather than in OnAddCard, so OnRemoveCard does
            // not undo it.
            gun.reloadTime = 1.5f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The subtraction in OnRemoveCard matches this, so taking and then dropping the card
            // leaves cdAdd where it started.
            block.cdAdd += 3f;
            player.gameObject.AddComponent<GoldExperienceEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            block.cdAdd -= 3f;
            GoldExperienceEffect effect = player.gameObject.GetComponent<GoldExperienceEffect>();
            // Unity's bool conversion is false for both a missing component and a destroyed one,
            // so removal does nothing when no effect is attached.
            if (effect)
            {
                GameObject.Destroy(effect);
            }
        }

        protected override string GetTitle() { return "Gold Experience"; }
        protected override string GetDescription() { return "Block to grow a tree! Shoot poison snakes once per reload!"; }
        protected override GameObject GetCardArt() { return null; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Rare; }
        protected override CardInfoStat[] GetStats() {
            return new CardInfoStat[] {
                new CardInfoStat { positive = true, stat = "Block", amount = "Grows Tree", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Snake Shot", amount = "1 Per Reload", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Snake", amount = "Poison 4s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned},
                new CardInfoStat { positive = false, stat = "Reload Speed", amount = "+1.5s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Block Cooldown", amount = "+0.5s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            }; 
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class GoldExperienceEffect : MonoBehaviour
    {
        private Player player;
        private Gun gun;
        private Block block;
        /// <summary>
        /// -1 means there is no reading yet, so the first ammo value read is stored without being
        /// treated as a reload.
        /// </summary>
        private int lastAmmoCount = -1;
        /// <summary>
        /// The first shot of a clip sets this, and only Update clears it, when the ammo count
        /// rises.
        /// </summary>
        private bool snakeFiredThisClip = false;
        
        /// <summary>
        /// Trees are kept in spawn order, oldest first. An entry can turn null if its tree is
        /// destroyed elsewhere, so SpawnTree prunes the list before using it.
        /// </summary>
        private List<GameObject> activeTrees = new List<GameObject>();
        private const int MAX_TREES = 3;
        
        /// <summary>
        /// Both subscriptions need the player's gun and block. OnDestroy removes them so the events
        /// stop calling a destroyed component.
        /// </summary>
        private void Start()
        {
            player = GetComponent<Player>();
            gun = player.data.weaponHandler.gun;
            block = player.data.block;
            
            gun.ShootPojectileAction += OnShoot;
            block.BlockAction += OnBlock;
        }

        private void Update()
        {
            GunAmmo ammo = gun.GetComponentInChildren<GunAmmo>();
            if (ammo != null)
            {
                try {
                    // Reads the non-public currentAmmo field through UnboundLib reflection, and
                    // swallows any failure, which leaves the snake flag unchanged. Example: the
                    // counts go 3, 2, 1, then 6 after a reload; the step from 1 to 6 clears the
                    // flag.
                    int currentAmmo = (int)ammo.GetFieldValue("currentAmmo");
                    if (currentAmmo > lastAmmoCount && lastAmmoCount != -1)
                    {
                        snakeFiredThisClip = false;
                    }
                    lastAmmoCount = currentAmmo;
                } catch { }
            }
        }

        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // No tree is planted when no usable ground lies within 50 units below the player.
            if (FindGround(out Vector3 groundPos))
                SpawnTree(groundPos);
        }
        
        private bool FindGround(out Vector3 groundPos)
        {
            groundPos = player.transform.position;
            
            // The loop below keeps the shortest distance itself instead of relying on the order of
            // the hits.
            RaycastHit2D[] hits = Physics2D.RaycastAll(player.transform.position, Vector2.down, 50f);
            
            float closest = float.MaxValue;
            bool found = false;
            
            foreach (var hit in hits)
            {
                // Trigger colliders are not solid ground, so they are skipped.
                if (hit.collider == null || hit.collider.isTrigger) continue;
                
                bool isPlayerOrTree = false;
                // Colliders belonging to any player, this one included, are excluded so the ray
                // does not stop on a body.
                foreach (Player p in PlayerManager.instance.players)
                {
                    if (hit.collider.transform.root == p.transform || hit.collider.gameObject == p.gameObject)
                    {
                        isPlayerOrTree = true;
                        break;
                    }
                }
                
                // Relies on the name given in SpawnTree, so a tree is never planted on top of
                // another tree.
                if (hit.collider.gameObject.name == "GETree" || hit.collider.transform.root.name == "GETree")
                    isPlayerOrTree = true;
                
                if (!isPlayerOrTree && hit.distance < closest)
                {
                    closest = hit.distance;
                    groundPos = hit.point;
                    found = true;
                }
            }
            
            return found;
        }

        private void OnShoot(GameObject projectile)
        {
            // Only the first projectile of a clip makes a snake.
            if (snakeFiredThisClip) return;
            snakeFiredThisClip = true;
            
            Vector2 aimDir = Vector2.right;
            
            GeneralInput input = player.data.input;
            if (input != null && (Vector2)input.aimDirection != Vector2.zero)
            {
                aimDir = ((Vector2)input.aimDirection).normalized;
            }
            else
            {
                // With no aim input, the facing direction comes from the sign of the player's x
                // scale.
                aimDir = player.transform.localScale.x > 0 ? Vector2.right : Vector2.left;
            }
            
            // Waiting five frames lets the projectile pick up speed. If it is still alive and
            // moving faster than 0.1, its heading replaces the aim direction captured by the
            // lambda.
            Unbound.Instance.ExecuteAfterFrames(5, () => {
                if (projectile != null)
                {
                    Rigidbody2D rb = projectile.GetComponent<Rigidbody2D>();
                    if (rb != null && rb.velocity.magnitude > 0.1f)
                    {
                        aimDir = rb.velocity.normalized;
                    }
                }
                
                GameObject snakeObj = new GameObject("GESnake");
                // The snake starts 1.5 units from the player along the chosen direction.
                snakeObj.transform.position = player.transform.position + (Vector3)(aimDir * 1.5f);
                GoldSnake snake = snakeObj.AddComponent<GoldSnake>();
                snake.owner = player;
                snake.direction = aimDir;
            });
        }
        
        private void SpawnTree(Vector3 groundPos)
        {
            // Removes trees that were destroyed elsewhere, so the cap counts only live ones.
            activeTrees.RemoveAll(t => t == null);
            
            // Example: with three live trees, a fourth block destroys the tree at index 0 and
            // appends the new one, leaving three.
            if (activeTrees.Count >= MAX_TREES)
            {
                GameObject oldTree = activeTrees[0];
                if (oldTree != null)
                    Destroy(oldTree);
                activeTrees.RemoveAt(0);
            }
            
            GameObject treeObj = new GameObject("GETree");
            treeObj.transform.position = groundPos;
            GoldTree tree = treeObj.AddComponent<GoldTree>();
            tree.owner = player;
            activeTrees.Add(treeObj);
        }
        
        private void OnDestroy()
        {
            if (gun != null)
                gun.ShootPojectileAction -= OnShoot;
            if (block != null)
                block.BlockAction -= OnBlock;
            // The trees belong to this component and are destroyed along with it.
            foreach (GameObject tree in activeTrees)
            {
                if (tree != null)
                    Destroy(tree);
            }
            activeTrees.Clear();
        }
    }
}
