/*
 * Tests the stand cards through the game fixture: Gold Experience's trees and snakes, Requiem's
 * launching aura, The World's time stop, and November Rain's drops. Each test picks a card, then
 * drives blocks, shots, positions and waits frame by frame. Health, velocity, gun stats and named
 * root objects show each effect. The tests also check that these effects stop on their timers and
 * on card removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace JojoCards.Tests
{
    /// <summary>Gold Experience, its trees and its snakes.</summary>
    public class GoldExperienceTests : GameTest
    {
        /// <summary>
        /// Fires the block action directly instead of going through Block. The tree test uses it to
        /// grow trees back to back without waiting out the block cooldown.
        /// </summary>
        private static void OtherBlockTrigger(Player player) =>
            player.data.block.BlockAction(BlockTrigger.BlockTriggerType.Default);

        [Fact]
        public void BlockGrowsATreeAndTheFirstShotSendsAPoisonSnake()
        {
            Pick(one, "Gold Experience");
            // Gold Experience adds 3 s to the block cooldown.
            Assert.Equal(3f, one.data.block.cdAdd);
            Assert.True(Block(one));
            Wait(0.1f);
            // The tree grows at the blocker's x of -5 and sits on the ground top at y 0, not at
            // the player's y of 1.
            GameObject tree = Assert.Single(Roots("GETree"));
            Assert.Equal(-5f, tree.transform.position.x, 3);
            Assert.Equal(0f, tree.transform.position.y, 3);

            Pick(two, "Stone Mask"); // 170 health outlasts the snake and its poison
            Aim(one, 0f, 1f); // the bullet flies up, so only the snake reaches two
            Assert.True(Shoot(one));
            // Steps at most 240 frames, 4 s at 60 steps a second, until the snake's poison appears
            // on two.
            for (int i = 0; i < 240 && two.GetComponent<SnakePoisonEffect>() == null; i++) Engine.Step();
            // The snake's hit takes 15 off two's 170 health.
            Assert.Equal(155f, two.data.health, 3);
            Assert.True(two.GetComponent<Rigidbody2D>().velocity.x > 1f);
            Wait(0.45f);
            // One poison tick of 10 lands within the next 0.45 s.
            Assert.Equal(145f, two.data.health, 3);
            Wait(4f);
            Assert.Null(two.GetComponent<SnakePoisonEffect>());
            // Poison is gone after about 4 s, and its 10 ticks of 10 leave 55.
            Assert.Equal(155f - 100f, two.data.health, 3); // 10 ticks in 4 s

            // The tree was grown about 0.1 + 0.45 + 4 s earlier, so waiting 8 s more passes its 12
            // s life.
            Wait(8f); // the tree lives 12 s
            Assert.Empty(Roots("GETree"));
        }

        [Fact]
        public void OnlyTheFirstShotOfAClipSendsASnakeAndAReloadSendsAnother()
        {
            Pick(one, "Gold Experience");
            At(two, 25f, 1f);
            Aim(one, 0f, 1f);
            var snakes = new HashSet<GameObject>();
            void Run(float seconds)
            {
                // Steps at 60 frames a second and collects every snake seen, so a snake that dies
                // before the next check is still counted.
                for (int i = 0; i < (int)Math.Round(seconds * 60f); i++)
                {
                    Engine.Step();
                    snakes.UnionWith(Roots("GESnake"));
                }
            }

            for (int shot = 0; shot < 3; shot++)
            {
                Assert.True(Shoot(one));
                Run(0.35f);
            }
            // Three shots from one clip produce one snake, from the first shot only.
            Assert.Single(snakes);

            Run(1.6f); // reload time 1 x 1.5
            Assert.Equal(3, Ammo(one));
            Assert.True(Shoot(one));
            Run(0.2f);
            Assert.Equal(2, snakes.Count);
        }

        [Fact]
        public void AFourthTreeRemovesTheOldestAndTreesGrowOnTheGroundNotOnTrees()
        {
            Pick(one, "Gold Experience");
            foreach (float x in new[] { -5f, -3f, -1f })
            {
                At(one, x, 1f);
                OtherBlockTrigger(one);
            }
            Wait(2f); // full grown, the player stands inside the last trunk
            OtherBlockTrigger(one);
            Engine.Step();

            GameObject[] trees = Roots("GETree");
            // The first tree at -5 is the oldest and is removed. The fourth tree, grown while the
            // player stands in the -1 trunk, lands on the ground at -1 too, not on top of the
            // tree.
            Assert.Equal(new[] { -3f, -1f, -1f }, trees.Select(t => t.transform.position.x).OrderBy(x => x));
            Assert.All(trees, t => Assert.Equal(0f, t.transform.position.y, 3));
        }

        [Fact]
        public void NoTreeGrowsWithNoGroundBelow()
        {
            Pick(one, "Gold Experience");
            // With no ground within 50 below the blocker, no tree is placed at all.
            At(one, -5f, 60f); // the ground is more than 50 below
            Assert.True(Block(one));
            Wait(0.1f);
            Assert.Empty(Roots("GETree"));
        }

        [Fact]
        public void AnEnemyAtTheTrunkTakes8EveryQuarterSecondAndTheOwnerNothing()
        {
            Pick(one, "Gold Experience");
            Assert.True(Block(one));
            Engine.Step();
            At(two, -5f, 1f);
            Wait(0.6f); // ticks near 0, 0.25 and 0.5 s
            // Three ticks of 8 take 24 off the enemy, and the tree's owner takes nothing.
            Assert.Equal(100f - 24f, two.data.health, 3);
            Assert.Equal(100f, one.data.health, 3);
        }
    }

    /// <summary>Gold Experience Requiem.</summary>
    public class GoldExperienceRequiemTests : GameTest
    {
        /// <summary>
        /// Every Requiem test starts with one holding the combo built from Gold Experience and
        /// Beetle Arrow.
        /// </summary>
        public GoldExperienceRequiemTests()
        {
            Pick(one, "Gold Experience");
            Pick(one, "Beetle Arrow");
            PickStart();
        }

        [Fact]
        public void EnemiesWithinFiveAreLaunchedAway()
        {
            Assert.True(Holds(one, "Gold Experience Requiem"));
            Wait(0.1f);
            // Two starts 10 away, outside the 5-unit aura, so it is not moved.
            Assert.Equal(Vector2.zero, two.GetComponent<Rigidbody2D>().velocity); // 10 away

            At(two, -9f, 1f);
            Engine.Step();
            Vector2 velocity = two.GetComponent<Rigidbody2D>().velocity;
            // At -9, two is 4 to the left of one, so it is launched left and upward.
            Assert.True(velocity.x < -5f);
            Assert.True(velocity.y > 0f);
        }

        [Fact]
        public void EachEnemyIsLaunchedAtMostEveryHalfSecond()
        {
            Rigidbody2D body = two.GetComponent<Rigidbody2D>();
            At(two, -2f, 1f);
            Engine.Step();
            Assert.True(body.velocity.x > 5f);

            // Velocity is cleared and two is put back in the aura. A launch within 0.3 s would
            // show, but only the wait past 0.5 s launches it again.
            body.velocity = Vector2.zero;
            At(two, -2f, 1f);
            Wait(0.3f);
            Assert.Equal(Vector2.zero, body.velocity);
            Wait(0.3f);
            Assert.True(body.velocity.x > 5f);
        }
    }

    /// <summary>The World.</summary>
    public class TheWorldTests : GameTest
    {
        private Gun TwoGun => two.data.weaponHandler.gun;

        [Fact]
        public void BlockStopsEveryOtherPlayerForFiveSeconds()
        {
            Pick(one, "The World");
            // The World adds 8 s to the block cooldown.
            Assert.Equal(8f, one.data.block.cdAdd);
            Assert.True(Block(one));
            Stick(two, 1f);
            Wait(4.5f);
            Assert.False(Shoot(two));
            Assert.False(Block(two));
            // Two held its stick right for the whole stop yet has not moved from x 5, and it can
            // neither shoot nor block.
            Assert.Equal(5f, two.transform.position.x, 3);

            Wait(0.6f);
            // After 5.1 s two's attack speed and block cooldown are back at their values of 0.3
            // and 1.
            Assert.Equal(0.3f, TwoGun.attackSpeed, 3);
            Assert.Equal(1f, two.data.block.cooldown, 3);
            Wait(1f); // the stun of the last hold lasts up to 1 s more
            Assert.True(two.transform.position.x > 5f);
            Assert.True(Shoot(two));
            Assert.True(Block(two));
        }

        [Fact]
        public void EnemyProjectilesHangInTheAirWhileTheHoldersFlyOn()
        {
            Pick(one, "The World");
            Aim(two, -1f, 0f);
            Assert.True(Shoot(two));
            Assert.True(Shoot(one));
            Assert.True(Block(one));
            Wait(1f);
            GameObject bullet = Assert.Single(Roots("Bullet"));
            // Two's bullet, fired left from x 5, hangs at x 4 while one's shot travels on and hits
            // two for 55.
            Assert.Equal(4f, bullet.transform.position.x, 3);
            Assert.Equal(1f, bullet.transform.position.y, 3);
            Assert.Equal(100f, one.data.health, 3);
            Assert.Equal(45f, two.data.health, 3);

            Assert.True(Shoot(one)); // fired during the stop
            Wait(0.5f);
            // One's second shot, fired during the stop, takes two's last 45.
            Assert.True(two.data.dead);

            Wait(4f); // the held bullet flies on after the stop
            Assert.Empty(Roots("Bullet"));
            // The held bullet resumes after the stop and hits one for 55.
            Assert.Equal(45f, one.data.health, 3);
        }

        [Fact]
        public void ABlockDuringTheStopChangesNothing()
        {
            Pick(one, "The World");
            Assert.True(Block(one));
            Wait(3f);
            // 3 s is inside the 1 + 8 s block cooldown, so Block is refused. The raw block action
            // below still fires.
            Assert.False(Block(one)); // cooldown 1 + 8
            one.data.block.BlockAction(BlockTrigger.BlockTriggerType.Default); // another block trigger
            // The second trigger adds no second overlay.
            Assert.Single(Roots("TimeStopOverlay"));

            // 3 + 2.1 s puts the release just past 5 s from the first block, so the second trigger
            // did not extend the stop.
            Wait(2.1f); // still released 5 s after the first block
            Assert.Empty(Roots("TimeStopOverlay"));
            Assert.Equal(0.3f, TwoGun.attackSpeed, 3);
            Assert.Equal(1f, two.data.block.cooldown, 3);
        }

        [Fact]
        public void RemovingTheWorldMidStopReleasesEveryone()
        {
            Pick(one, "The World");
            Aim(two, -1f, 0f);
            Assert.True(Shoot(two));
            Assert.True(Block(one));
            Wait(1f);

            Remove(one, "The World");
            // Removal ends the stop at once: the overlay goes, and two's gun and block come back.
            Assert.Empty(Roots("TimeStopOverlay"));
            Assert.Equal(0.3f, TwoGun.attackSpeed, 3);
            Assert.Equal(1f, two.data.block.cooldown, 3);
            Wait(0.5f); // the held bullet flies on into one
            Assert.Equal(45f, one.data.health, 3);
            Wait(1f);
            Assert.True(Shoot(two));
        }
    }

    /// <summary>November Rain.</summary>
    public class NovemberRainTests : GameTest
    {
        private Gun OneGun => one.data.weaponHandler.gun;

        [Fact]
        public void BlockTogglesARainOf12DamageDropsThatHoldsTheGun()
        {
            Pick(one, "November Rain");
            // November Rain adds 2 s to the block cooldown.
            Assert.Equal(2f, one.data.block.cdAdd);
            At(two, -3f, 1f);
            Assert.True(Block(one));
            Wait(0.1f);
            // While it rains, one's gun cannot fire.
            Assert.False(Shoot(one));

            Wait(1.5f); // drops start 15 up and fall 18 a second
            Sprite[] drawn = Roots("RainBullet")[0].GetComponentsInChildren<SpriteRenderer>().Select(r => r.sprite).ToArray();
            float taken = 100f - two.data.health;
            Assert.True(taken >= 12f);
            // Every drop deals 12, so the damage taken is a whole multiple of 12.
            Assert.Equal(0f, taken % 12f, 3);
            Assert.Equal(100f, one.data.health, 3);

            At(two, 25f, 1f); // beyond 9 of the rain
            float health = two.data.health;
            Wait(1.5f);
            // At x 25 two is out of the rain's reach, and its health does not change.
            Assert.Equal(health, two.data.health, 3);

            // 0.1 + 1.5 + 1.5 s have passed, more than the 1 + 2 s cooldown, so a second block
            // ends the rain and returns the gun.
            Assert.True(Block(one)); // cooldown 1 + 2 has passed
            Assert.Equal(0.3f, OneGun.attackSpeed, 3);
            Assert.True(Shoot(one));
            Wait(3.1f); // the last drops end
            Assert.Empty(Roots("RainBullet"));
            // A drop's sprites and textures go with it.
            Assert.Equal(3, drawn.Length);
            Assert.All(drawn, s => Assert.True(s == null && s.texture == null));
        }

        [Fact]
        public void RemovingNovemberRainWhileItRainsGivesTheGunBack()
        {
            Pick(one, "November Rain");
            Assert.True(Block(one));
            Wait(0.5f);
            // The card art is read before removal so the test can show that removal leaves it in
            // place.
            Sprite art = CardArtManager.NovemberRainSprite;

            Remove(one, "November Rain");
            Assert.Equal(0.3f, OneGun.attackSpeed, 3);
            // Removing the card returns the gun's attack speed and deletes the stand object under
            // one.
            Assert.Null(one.transform.Find("NovRainStand"));
            Assert.True(art != null); // the shipped art outlives the stand
            Assert.True(Shoot(one));
            // Drops already falling end on their own about 3 s later.
            Wait(3.1f);
            Assert.Empty(Roots("RainBullet"));
        }
    }
}
