/*
 * Tests Echoes ACT3, Killer Queen, Stone Mask, Hamon and Hamon Bubbles through the game fixture.
 * Each test picks cards for the two players, places them, then shoots, blocks and waits. Health,
 * gun stats, velocities and named objects show the result. Most damage numbers follow from a base
 * shot of 55 against 100 health, or 170 with Stone Mask. Card removal is checked to undo slows,
 * visuals and shot effects.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace JojoCards.Tests
{
    /// <summary>Echoes ACT3, Killer Queen, Stone Mask, Hamon and Hamon Bubbles.</summary>
    public class VampireCardTests : GameTest
    {
        [Fact]
        public void EchoesAct3SlowsAndPushesDownAnEnemyInItsAura()
        {
            Pick(one, "Echoes ACT3");
            At(two, 0f, 1f);
            Stick(two, 1f);
            Wait(1f);

            // An enemy in the aura has its movement speed set to 0.2.
            Assert.Equal(0.2f, two.data.stats.movementSpeed, 3);
            // 0.2 * 10 units/s for the 59 frames after the stick is read.
            Assert.InRange(two.transform.position.x, 1.9f, 2.05f);
            Assert.True(two.GetComponent<Rigidbody2D>().velocity.y <= -5f);
            // Pushed down onto the ground, whose top is y = 0, and held there.
            Assert.Equal(0.5f, two.transform.position.y, 3);
        }

        [Fact]
        public void EchoesAct3GivesTheSpeedBackOnLeavingAndOnRemoval()
        {
            Pick(one, "Echoes ACT3");
            At(two, 2f, 1f);
            Wait(0.1f);
            // Two at 2 from the aura's holder is inside it.
            Assert.Equal(0.2f, two.data.stats.movementSpeed, 3);

            At(two, 20f, 1f);
            Wait(0.1f);
            // At x 20 two is outside the aura, so its speed returns to 1 and its gravity lines are
            // removed.
            Assert.Equal(1f, two.data.stats.movementSpeed, 3);
            Assert.Empty(two.GetComponentsInChildren<GravityLinesVisual>());

            // Coming back slows once again, not on top of the old slow.
            At(two, 2f, 1f);
            Wait(0.1f);
            Assert.Equal(0.2f, two.data.stats.movementSpeed, 3);

            Remove(one, "Echoes ACT3");
            Wait(0.1f);
            // Removing the card restores the speed of an enemy still inside the aura, and deletes
            // the aura and visuals.
            Assert.Equal(1f, two.data.stats.movementSpeed, 3);
            Assert.Empty(two.GetComponentsInChildren<GravityLinesVisual>());
            Assert.Null(one.transform.Find("EchoesAura"));
        }

        [Fact]
        public void KillerQueenMarksAnEnemyNearTheShotAndBlockDetonatesIt()
        {
            Pick(one, "Killer Queen");
            // Killer Queen scales gun damage to 0.8 and adds 0.25 s to the block cooldown.
            Assert.Equal(0.8f, one.data.weaponHandler.gun.damage, 3);
            Assert.Equal(0.25f, one.data.block.cdAdd, 3);
            Pick(two, "Stone Mask"); // 170 health, so two lives through the blast
            At(two, -3f, 1f);
            Aim(one, 1f, -1f); // into the ground at about (-3.8, -0.2), 1.4 from two
            Assert.True(Shoot(one));
            Wait(0.1f);
            // A marking shot lands in the ground and does not touch two's health.
            Assert.Equal(170f, two.data.health, 3);

            Assert.True(Block(one));
            // The detonation takes 150 off two's 170.
            Assert.Equal(20f, two.data.health, 3);
            // 10000 * 0.5 upward over a mass of 500.
            Assert.True(two.GetComponent<Rigidbody2D>().velocity.y > 5f);
            // The holder, 2 from the mark, is never hit by its own detonation.
            Assert.Equal(100f, one.data.health, 3);
            // The holder's body is also left unpushed by its own blast.
            Assert.Equal(Vector2.zero, one.GetComponent<Rigidbody2D>().velocity);
            Assert.Single(Roots("KQExplosion"));
        }

        [Fact]
        public void KillerQueenShotEndingFarFromEnemiesMarksNobody()
        {
            Pick(one, "Killer Queen");
            // A shot ending far from every enemy marks no one, so a later block detonates nothing.
            Aim(one, 1f, -1f); // ends 1.8 from its own shooter, 9 from two
            Assert.True(Shoot(one));
            Wait(0.1f);
            Assert.Empty(one.GetComponentsInChildren<KillerQueenMarkVisual>());
            Assert.Empty(two.GetComponentsInChildren<KillerQueenMarkVisual>());

            Assert.True(Block(one));
            Assert.Equal(100f, two.data.health, 3);
            Assert.Equal(100f, one.data.health, 3);
            Assert.Empty(Roots("KQExplosion"));
        }

        [Fact]
        public void StoneMaskRaisesHealthAndHealsOnAHit()
        {
            Pick(one, "Stone Mask");
            // Stone Mask raises max and current health from 100 to 170.
            Assert.Equal(170f, one.data.MaxHealth, 3);
            Assert.Equal(170f, one.data.health, 3);

            Aim(two, -1f, 0f);
            Assert.True(Shoot(two));
            Wait(0.5f);
            // Two's shot of 55 brings one from 170 to 115.
            Assert.Equal(115f, one.data.health, 3);

            Assert.True(Shoot(one));
            Wait(0.5f);
            Assert.Equal(45f, two.data.health, 3);
            // One's hit of 55 on two heals one by 20, from 115 to 135.
            Assert.Equal(135f, one.data.health, 3);
        }

        [Fact]
        public void StoneMaskHealsNobodyAtFullHealthOrFarFromEnemies()
        {
            Pick(one, "Stone Mask");
            Assert.True(Shoot(one));
            Wait(0.5f);
            Assert.Equal(45f, two.data.health, 3);
            // One is at full 170 when its shot lands, so no heal applies.
            Assert.Equal(170f, one.data.health, 3);

            Aim(two, -1f, 0f);
            Assert.True(Shoot(two));
            Wait(0.5f);
            Assert.Equal(115f, one.data.health, 3);

            Aim(one, 1f, -1f); // ends in the ground near its shooter, 8 from two
            Assert.True(Shoot(one));
            Wait(0.5f);
            // A shot ending far from enemies heals nothing and shows no lifesteal visual.
            Assert.Equal(115f, one.data.health, 3);
            Assert.Empty(Roots("LifestealVisual"));
        }

        [Fact]
        public void HamonRaisesHealthAndHitsAStoneMaskHolderFor50More()
        {
            Pick(one, "Hamon");
            // Hamon raises max and current health from 100 to 150.
            Assert.Equal(150f, one.data.MaxHealth, 3);
            Assert.Equal(150f, one.data.health, 3);
            Pick(two, "Stone Mask");

            Assert.True(Shoot(one));
            Wait(0.5f);
            // Against a Stone Mask holder the shot deals 55 plus 50, taking 170 down to 65.
            Assert.Equal(170f - 55f - 50f, two.data.health, 3);
        }

        [Fact]
        public void HamonBonusSkipsPlainEnemiesAndTheUltimateLifeForm()
        {
            Pick(one, "Hamon");
            Assert.True(Shoot(one));
            Wait(0.5f);
            // Against an enemy without Stone Mask the shot deals only the plain 55.
            Assert.Equal(45f, two.data.health, 3);

            Pick(two, "Stone Mask");
            Pick(two, "Red Stone of Aja");
            PickStart();
            Assert.True(Holds(two, "Ultimate Life Form"));
            Assert.NotNull(two.GetComponent<StoneMaskEffect>());
            float before = two.data.health;

            Assert.True(Shoot(one));
            Wait(0.5f);
            // The Ultimate Life Form still has a Stone Mask component, yet takes only 55 and shows
            // no Hamon hit.
            Assert.Equal(before - 55f, two.data.health, 3);
            Assert.Empty(Roots("HamonHit"));
        }

        [Fact]
        public void HamonBubblesChangesTheGunAndHitsAStoneMaskHolderFor50More()
        {
            Pick(one, "Hamon Bubbles");
            Gun gun = one.data.weaponHandler.gun;
            // Hamon Bubbles sets the gun to 1.25 damage, 0.4 projectile speed, no gravity, 0.24
            // attack speed, size 2 and 8 ammo.
            Assert.Equal(1.25f, gun.damage, 3);
            Assert.Equal(0.4f, gun.projectileSpeed, 3);
            Assert.Equal(0f, gun.gravity, 3);
            Assert.Equal(0.24f, gun.attackSpeed, 3);
            Assert.Equal(2f, gun.projectileSize, 3);
            Assert.Equal(8, gun.ammo);
            Pick(two, "Stone Mask");

            Assert.True(Shoot(one));
            GameObject bubble = Roots("Bullet").Single();
            Wait(0.1f);
            // 40 * 0.4 units/s, level.
            Assert.Equal(new Vector2(16f, 0f), bubble.GetComponent<Rigidbody2D>().velocity);
            Wait(1f);
            // Damage is 55 times 1.25, which is 68.75, plus the 50 bonus, leaving 170 - 118.75 =
            // 51.25.
            Assert.Equal(170f - 55f * 1.25f - 50f, two.data.health, 3);
        }

        [Fact]
        public void HamonBubblesRestylesAShotTwoFramesAfterIt()
        {
            Pick(one, "Hamon Bubbles");
            Assert.True(Shoot(one));
            GameObject bubble = Roots("Bullet").Single();
            Engine.Step();
            // One frame after the shot the bullet still has its plain scale of 1.
            Assert.Equal(1f, bubble.transform.localScale.x, 3);

            Engine.Step();
            // On the second frame it is restyled to scale 2.2.
            Assert.Equal(2.2f, bubble.transform.localScale.x, 3);
            // 0.1 * (1 + size 2); the 2.2 scale of its transform makes it 0.66 in the world.
            Assert.Equal(0.3f, bubble.GetComponent<CircleCollider2D>().radius, 3);
            // The bubble is tinted a translucent blue.
            Assert.Equal(new Color(0.2f, 0.5f, 1f, 0.8f), bubble.GetComponent<SpriteRenderer>().color);
        }

        [Fact]
        public void RemovingKillerQueenHamonAndBubblesStopsWhatTheyDoToShots()
        {
            Pick(one, "Killer Queen");
            Pick(one, "Hamon");
            Pick(one, "Hamon Bubbles");
            Pick(two, "Stone Mask");
            // All three cards are removed, so the shot below carries no mark, no bubble styling
            // and no Hamon bonus.
            Remove(one, "Killer Queen");
            Remove(one, "Hamon");
            Remove(one, "Hamon Bubbles");

            Assert.True(Shoot(one));
            GameObject shot = Roots("Bullet").Single();
            Wait(0.1f);
            // The shot keeps its plain scale.
            Assert.Equal(1f, shot.transform.localScale.x, 3);
            Wait(1f);
            // The gun keeps 0.8 * 1.25 = 1: 55, with no Hamon bonus.
            Assert.Equal(115f, two.data.health, 3);
            Assert.True(Block(one));
            // No mark was placed, so this block damages no one.
            Assert.Equal(115f, two.data.health, 3);
        }
    }
}
