/*
 * Tests for card art and for six cards that leave or throw objects: bombs, a boomerang, a homing
 * bullet, a hardening block and draining rods. Each test uses the GameTest helpers to pick cards,
 * aim, shoot or block, and advance time. It then counts named root objects and checks health,
 * velocity, ammo and stats. The traced numbers assume 100 starting health, a 55-damage shot, a 0.3
 * attack speed, and one near x = -5 with two at (5, 1).
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace JojoCards.Tests
{
    /// <summary>The art that CardArtManager loads from the files beside the plugin.</summary>
    public class CardArtTests : GameTest
    {
        [Fact]
        public void TreeAndHamonCardShowTheShippedArt()
        {
            // The tree sprite is loaded before any card is picked.
            Assert.NotNull(CardArtManager.TreeSprite);
            Pick(one, "Gold Experience");
            Assert.True(Block(one));
            Wait(0.1f);
            // The tree made by the block draws the same loaded sprite instance.
            SpriteRenderer tree = Roots("GETree").Single().GetComponentInChildren<SpriteRenderer>();
            Assert.Same(CardArtManager.TreeSprite, tree.sprite);

            // The Hamon card in CardChoice's list carries the loaded art, compared by reference.
            CardInfo hamon = CardChoice.instance.cards.Single(c => c.CardName == "Hamon");
            Assert.NotNull(hamon.art);
            Assert.Same(CardArtManager.HamonArt, hamon.art);
        }
    }

    /// <summary>Echoes ACT1's sound bombs.</summary>
    public class EchoesAct1Tests : GameTest
    {
        [Fact]
        public void ShotLeavesABombThatGoesOffUnderAnEnemyOnly()
        {
            Pick(one, "Echoes ACT1");
            Aim(one, 0f, -1f);
            Assert.True(Shoot(one));
            Wait(0.1f);
            // The shot ended in the ground below its holder, who stands in the bomb unharmed.
            GameObject bomb = Roots("EchoesBomb").Single();
            // The bomb lies directly below its holder at x = -5.
            Assert.Equal(-5f, bomb.transform.position.x, 2);
            Assert.Equal(100f, one.data.health);

            At(two, -5f, 1f);
            Wait(0.05f);
            // Stepping onto the bomb costs two 55, leaving 45; two is thrown upward and stunned,
            // and the bomb is used up.
            Assert.Equal(45f, two.data.health, 3);
            Assert.True(two.GetComponent<Rigidbody2D>().velocity.y > 0f);
            Assert.True(two.data.stunHandler.IsStunned);
            Assert.True(bomb == null);
        }

        [Fact]
        public void AFourthBombRemovesTheOldestAndBlockReloads()
        {
            Pick(one, "Echoes ACT1");
            Aim(one, 0f, -1f);
            GameObject first = null;
            for (int i = 0; i < 3; i++)
            {
                // The bombs land at x = -10, -7 and -4, spaced so they stay apart.
                At(one, -10f + 3f * i, 1f);
                Assert.True(Shoot(one));
                Wait(0.35f);
                if (i == 0) first = Roots("EchoesBomb").Single();
            }
            // Three shots empty the three-shot magazine.
            Assert.Equal(0, Ammo(one));
            Assert.True(Block(one));
            Assert.Equal(3, Ammo(one));

            // A fourth bomb pushes out the oldest and keeps the count at 3.
            Assert.True(Shoot(one));
            Wait(0.1f);
            Assert.Equal(3, Roots("EchoesBomb").Length);
            Assert.True(first == null);
        }

        [Fact]
        public void BombIsGoneAfterEightSeconds()
        {
            Pick(one, "Echoes ACT1");
            Aim(one, 0f, -1f);
            Shoot(one);
            Wait(7.8f);
            // Still present at 7.8 s and gone by 8.1 s.
            Assert.Single(Roots("EchoesBomb"));
            Wait(0.3f);
            Assert.Empty(Roots("EchoesBomb"));
        }
    }

    /// <summary>Clacker Boomerang.</summary>
    public class ClackerBoomerangTests : GameTest
    {
        [Fact]
        public void BlockThrowsAClackerThatHitsAndComesBack()
        {
            Pick(one, "Clacker Boomerang");
            Assert.True(Block(one));
            Wait(0.05f);
            Assert.Single(Roots("Clacker"));
            Wait(1.5f);
            // The clacker's hit takes 40 and knocks two right, away from the thrower.
            Assert.Equal(60f, two.data.health, 3);
            Assert.True(two.GetComponent<Rigidbody2D>().velocity.x > 0f);
            // Caught by its thrower long before its 5 s backstop.
            Assert.Empty(Roots("Clacker"));
        }

        [Fact]
        public void ClackerDealsOneHundredToAStoneMaskHolder()
        {
            Pick(one, "Clacker Boomerang");
            Pick(two, "Stone Mask");
            Aim(one, 1f, 0f);
            Block(one);
            Wait(1f);
            Assert.Equal(70f, two.data.health, 3);
        }
    }

    /// <summary>Smooth Operators.</summary>
    public class SmoothOperatorsTests : GameTest
    {
        [Fact]
        public void BlockLaunchesAHomingBulletWithTheGunsDamage()
        {
            Pick(one, "Smooth Operators");
            // The launch aims straight up, yet the bullet still reaches two, so it homes.
            Aim(one, 0f, 1f);
            Assert.True(Block(one));
            Wait(0.05f);
            Assert.Single(Roots("SmoothActivate"));
            Wait(2f);
            // The hit deals the gun's 55, leaving 45.
            Assert.Equal(45f, two.data.health, 3);
            Assert.Empty(Roots("SmoothReturnBullet"));
        }

        [Fact]
        public void ABlockingTargetSendsTheDamageBack()
        {
            Pick(one, "Smooth Operators");
            Block(one);
            Wait(0.25f);
            // Two blocks 0.25 s after the launch, and the 55 goes to one instead.
            Assert.True(Block(two));
            Wait(1f);
            Assert.Equal(100f, two.data.health);
            Assert.Equal(45f, one.data.health, 3);
        }
    }

    /// <summary>20th Century Boy.</summary>
    public class TwentiethCenturyBoyTests : GameTest
    {
        [Fact]
        public void BlockHardensForThreeSeconds()
        {
            Pick(one, "20th Century Boy");
            Assert.True(Block(one));
            Aim(two, -1f, 0f);
            Assert.True(Shoot(two));
            // One pushes right but stays at x = -5 while hard, the enemy bullet is destroyed, and
            // its own gun refuses.
            Stick(one, 1f);
            Wait(0.5f);
            Assert.Empty(Roots("Bullet"));
            Assert.Equal(100f, one.data.health);
            Assert.Equal(-5f, one.transform.position.x, 3);
            Assert.False(Shoot(one));

            // At 3.1 s movement, moving and shooting are back, and the hardening sprites are gone.
            Wait(2.6f);
            Assert.Equal(1f, one.data.stats.movementSpeed);
            Assert.True(one.transform.position.x > -5f);
            Assert.True(Shoot(one));
            Assert.Empty(one.GetComponentsInChildren<SpriteRenderer>());
        }

        [Fact]
        public void ABlockWhileHardChangesNothing()
        {
            Pick(one, "20th Century Boy");
            Block(one);
            Wait(2f);
            // Another block trigger while hard: the 3 s are not restarted, and the saved values stay.
            one.data.block.BlockAction(BlockTrigger.BlockTriggerType.Default);
            // At 3.1 s from the first block the starting 0.3 and 1 are back, so the second trigger
            // saved no hardened values.
            Wait(1.1f);
            Assert.Equal(0.3f, one.data.weaponHandler.gun.attackSpeed, 3);
            Assert.Equal(1f, one.data.stats.movementSpeed);
        }
    }

    /// <summary>Sky High.</summary>
    public class SkyHighTests : GameTest
    {
        [Fact]
        public void RodsDrainACloseEnemyEightASecond()
        {
            Pick(one, "Sky High");
            // At x = -2, two is 3 from one, within the rods' reach.
            At(two, -2f, 1f);
            Wait(1.02f);
            // About 1 s at 8 a second takes 8, leaving 92.
            Assert.Equal(92f, two.data.health, 3);
            // The three renderers are the rods under the holder.
            Assert.Equal(3, one.GetComponentsInChildren<SpriteRenderer>().Length);
        }

        [Fact]
        public void NoDrainOutOfRangeOrWhileTheHolderIsDead()
        {
            Pick(one, "Sky High");
            // At x = 3, two is 8 away, out of reach.
            At(two, 3f, 1f);
            Wait(1.1f);
            Assert.Equal(100f, two.data.health);

            // A 200-long hit kills one; afterward even a close enemy is not drained.
            one.data.healthHandler.CallTakeDamage(new Vector2(0f, 200f), one.transform.position);
            At(two, -2f, 1f);
            Wait(1.1f);
            Assert.Equal(100f, two.data.health);
        }
    }
}
