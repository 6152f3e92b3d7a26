/*
 * Tests for four control cards. Each test picks a card through the GameTest helpers, places, aims
 * and moves the two players, then shoots or blocks. It advances time with Wait and checks health,
 * stun state, positions, stats and named root objects. The numbers rely on the starting scene the
 * asserts show: one near x = -5, two at (5, 1), 100 health each, an attack speed of 0.3 and a
 * block cooldown of 1. Moving at full stick covers about 10 units a second.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace JojoCards.Tests
{
    /// <summary>Hierophant Green.</summary>
    public class HierophantGreenTests : GameTest
    {
        /// <summary>Player one fires along (dx, dy) from (x, y) and lets the shot end.</summary>
        private void Fire(float x, float y, float dx, float dy)
        {
            At(one, x, y);
            Aim(one, dx, dy);
            // Shoot returns false while the gun refuses, so the loop steps the engine one frame at
            // a time until a shot goes out. After 120 refused frames the test fails instead of
            // spinning forever.
            for (int i = 0; !Shoot(one); i++)
            {
                Assert.True(i < 120, "shot refused");
                Engine.Step();
            }
            // The short wait lets the bullet reach its end before the next Fire or assertion looks
            // at the string objects.
            Wait(0.1f);
        }

        /// <summary>Shots into both walls at y = 1.5 (more than 1 above the ground) string the arena across.</summary>
        private void StringAcross()
        {
            // The first end leaves a lone StringPoint and the second joins it into an
            // EmeraldString, so every caller starts with exactly one string at y = 1.5.
            Fire(-28f, 1.5f, -1f, 0f);
            Fire(28f, 1.5f, 1f, 0f);
        }

        [Fact]
        public void TwoShotEndsMakeAStringThatHoldsAnEnemyFor3Seconds()
        {
            Pick(one, "Hierophant Green");
            Fire(-28f, 1.5f, -1f, 0f);
            // A single end is kept as a pending point until a second one arrives.
            Assert.Single(Roots("StringPoint"));
            Fire(28f, 1.5f, 1f, 0f);
            // The second end uses up the pending point rather than leaving a second one beside the
            // string.
            Assert.Empty(Roots("StringPoint"));
            Assert.Single(Roots("EmeraldString"));

            // Two at (5, 1) is 0.5 from the string.
            Stick(two, 1f);
            Wait(1f);
            // Two pushes right for a full second yet stays at x = 5, so the string holds it in
            // place.
            Assert.Equal(5f, two.transform.position.x, 3);
            Assert.True(two.data.stunHandler.IsStunned);
            Assert.False(Shoot(two));
            Assert.False(Block(two));

            // Three seconds after the hold began, the string is gone and the gun and block values
            // are back at their starting 0.3 and 1.
            Wait(2f);
            Assert.Empty(Roots("EmeraldString"));
            Assert.Equal(0.3f, two.data.weaponHandler.gun.attackSpeed, 3);
            Assert.Equal(1f, two.data.block.cooldown, 3);
            // The last hold's 1 s stun runs out after the release.
            Wait(1f);
            Assert.True(Shoot(two));
        }

        [Fact]
        public void TheStringHoldsNoOwnerAndOnlyAnEnemyWithin08()
        {
            // At y = 0.6, two is 0.9 below the string, just outside the 0.8 reach.
            At(two, 5f, 0.6f);
            Pick(one, "Hierophant Green");
            StringAcross();
            // One stands on the string at (28, 1.5); two is 0.9 below it.
            Wait(0.5f);
            Assert.False(one.data.stunHandler.IsStunned);
            Assert.False(two.data.stunHandler.IsStunned);

            // At y = 0.8 the gap is 0.7, inside the reach, so the hold starts within 0.1 s.
            At(two, 5f, 0.8f);
            Wait(0.1f);
            Assert.True(two.data.stunHandler.IsStunned);
            Assert.False(one.data.stunHandler.IsStunned);
            // The owner touching its own string is never held and can still shoot.
            Assert.True(Shoot(one));
        }

        [Fact]
        public void AFourthStringRemovesTheOldest()
        {
            Pick(one, "Hierophant Green");
            // Shots aimed down from y = 1 end in the ground, so each pair of shots makes one
            // string.
            Fire(-5f, 1f, 0f, -1f);
            Fire(-3f, 1f, 0f, -1f);
            GameObject oldest = Roots("EmeraldString").Single();
            // Two shots already made one string; five more add strings on the 4th and 6th shots
            // and leave the 7th as a pending point, giving 3 strings and 1 point.
            for (int i = 0; i < 5; i++) Fire(-5f + i, 1f, 0f, -1f);
            Assert.Equal(3, Roots("EmeraldString").Length);
            Assert.Single(Roots("StringPoint"));

            // The eighth shot completes a fourth string, which pushes out the oldest, and it uses
            // up the pending point.
            Fire(0f, 1f, 0f, -1f);
            Assert.True(oldest == null);
            Assert.Equal(3, Roots("EmeraldString").Length);
            Assert.Empty(Roots("StringPoint"));
        }

        [Fact]
        public void RemovingTheCardReleasesTheHeldEnemyAndTakesTheStrings()
        {
            Pick(one, "Hierophant Green");
            StringAcross();
            // While two is held, its attack speed is float.MaxValue, which is how the shot refusal
            // shows.
            Assert.Equal(float.MaxValue, two.data.weaponHandler.gun.attackSpeed);

            // Removing the card must undo the hold at once, with no wait.
            Remove(one, "Hierophant Green");
            Assert.Empty(Roots("EmeraldString"));
            Assert.Equal(0.3f, two.data.weaponHandler.gun.attackSpeed, 3);
            Assert.Equal(1f, two.data.block.cooldown, 3);
        }
    }

    /// <summary>Wonder of U.</summary>
    public class WonderOfUTests : GameTest
    {
        [Fact]
        public void AnEnemyShotIsDestroyedBeforeItHitsAndHurtsItsShooter()
        {
            Pick(two, "Wonder of U");
            // One's default aim sends the shot toward two.
            Assert.True(Shoot(one));
            Wait(0.5f);
            Assert.Equal(100f, two.data.health, 3);
            Assert.Empty(Roots("Bullet"));
            // The shooter loses the 55 a plain shot deals, the same 55 two's own shot deals in the
            // last test.
            Assert.Equal(100f - 55f, one.data.health, 3);
            // Knocked back away from two, to the left.
            Assert.True(one.GetComponent<Rigidbody2D>().velocity.x < 0f);
            // One started at x = -5, so it has been pushed at least 0.5 farther left.
            Assert.True(one.transform.position.x < -5.5f);
        }

        [Fact]
        public void TheShooterTakesItsGunDamageTimes55()
        {
            Pick(one, "Killer Queen");
            Pick(two, "Wonder of U");
            Assert.True(Shoot(one));
            Wait(0.5f);
            // Killer Queen's damage x0.8 gives 44.
            Assert.Equal(100f - 44f, one.data.health, 3);
            Assert.Equal(100f, two.data.health, 3);
        }

        [Fact]
        public void TheHoldersOwnShotsPass()
        {
            Pick(two, "Wonder of U");
            Aim(two, -1f, 0f);
            Assert.True(Shoot(two));
            Wait(0.5f);
            // Two's shot is untouched and deals the usual 55 to one.
            Assert.Equal(100f - 55f, one.data.health, 3);
            Assert.Equal(100f, two.data.health, 3);
        }
    }

    /// <summary>Fun Fun Fun.</summary>
    public class FunFunFunTests : GameTest
    {
        [Fact]
        public void BlockAboveAnEnemyMovesItWithThisMachinesKeys()
        {
            Pick(one, "Fun Fun Fun");
            // One stands 2 to the right of two and 3 above it.
            At(one, 3f, 4f);
            Assert.True(Block(one));
            // D stays held for the rest of the test; only the controlled enemy responds to it.
            Input.SetKey(KeyCode.D, true);
            // Both sticks push left, but two still goes right and one stays put.
            Stick(two, -1f);
            Stick(one, -1f);
            Wait(1f);
            // D moves two right at 10 units a second; its own stick is ignored.
            Assert.True(two.transform.position.x > 14f);
            // The controller is held exactly where it stood, with its movement speed set to 0.
            Assert.Equal(new Vector3(3f, 4f, 0f), one.transform.position);
            Assert.False(Shoot(one));
        }

        [Fact]
        public void ControlEndsAfter5SecondsWithBothRestored()
        {
            Pick(one, "Fun Fun Fun");
            At(one, 3f, 4f);
            Assert.True(Block(one));
            Input.SetKey(KeyCode.D, true);
            Wait(4.9f);
            Assert.Equal(0f, one.data.stats.movementSpeed);

            Wait(0.2f);
            // At 5.1 s the controller's movement speed and gravity are back to 1.
            Assert.Equal(1f, one.data.stats.movementSpeed);
            Assert.Equal(1f, one.data.stats.gravity);
            Assert.True(Shoot(one));
            // Two follows its own stick again, though D is still held.
            float x = two.transform.position.x;
            Stick(two, -1f);
            Wait(0.5f);
            // Over 0.5 s at 10 units a second, two moves about 5 left, so more than 4.
            Assert.True(two.transform.position.x < x - 4f);
        }

        [Fact]
        public void BlockWithNoEnemyBelowDoesNothing()
        {
            Pick(one, "Fun Fun Fun");
            Input.SetKey(KeyCode.D, true);
            // 1.5 above two, then 3 above but 10 to the side.
            At(one, 3f, 2.5f);
            Assert.True(Block(one));
            Wait(0.5f);
            At(one, -5f, 4f);
            // The long wait lets the block come off cooldown, so the second Block call is
            // accepted.
            Wait(11f);
            Assert.True(Block(one));
            Wait(0.5f);
            Assert.Equal(5f, two.transform.position.x, 3);
            // Neither block found a target, so no announcement object was made.
            Assert.Empty(Roots("FFFAnnounce"));
            Assert.True(Shoot(one));
        }

        [Fact]
        public void ControlEndsAtOnceWhenTheEnemyDies()
        {
            Pick(one, "Fun Fun Fun");
            At(one, 3f, 4f);
            Assert.True(Block(one));
            Wait(0.5f);
            // A 200-long damage vector takes two from 100 to dead.
            two.data.healthHandler.CallTakeDamage(new Vector2(0f, 200f), two.transform.position);
            Wait(0.1f);
            Assert.Equal(1f, one.data.stats.movementSpeed);
            Assert.True(Shoot(one));
        }
    }

    /// <summary>Talking Head.</summary>
    public class TalkingHeadTests : GameTest
    {
        [Fact]
        public void BlockReversesEnemyMovementFor5Seconds()
        {
            Pick(one, "Talking Head");
            Assert.True(Block(one));
            // Both players push right with the same stick value.
            Stick(one, 1f);
            Stick(two, 1f);
            Wait(1f);
            // Both push right at 10 units a second; only the enemy goes left.
            Assert.True(two.transform.position.x < -4f);
            // One, starting at -5, moves normally to beyond 4.
            Assert.True(one.transform.position.x > 4f);

            // At 5.1 s the reversal has ended, so two's right push moves it right again by about 5
            // in 0.5 s.
            Wait(4.1f);
            float x = two.transform.position.x;
            Wait(0.5f);
            Assert.True(two.transform.position.x > x + 4f);
        }

        [Fact]
        public void ASecondBlockRestartsThe5Seconds()
        {
            Pick(one, "Talking Head");
            Assert.True(Block(one));
            Wait(3f);
            // At 3 s the host's block is still on cooldown.
            Assert.False(Block(one));
            // cdAdd 8 refuses the host's block, so the block trigger is called as another trigger would.
            one.data.block.BlockAction(BlockTrigger.BlockTriggerType.Default);
            // At 6 s the first reversal would already be over, so negative speed here shows the
            // second block restarted the 5 s.
            Wait(3f);
            Assert.True(two.data.stats.movementSpeed < 0f);
            // 5.1 s after the restart both speeds are 1; the holder's speed was never changed.
            Wait(2.1f);
            Assert.Equal(1f, two.data.stats.movementSpeed);
            Assert.Equal(1f, one.data.stats.movementSpeed);
        }
    }
}
