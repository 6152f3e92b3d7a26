/*
 * Tests for three health cards: a distance-based drain, a rewind to earlier health on block, and a
 * poison cloud. Each test picks a card, moves players or deals damage directly through
 * healthHandler.CallTakeDamage and Heal, then advances time with Wait and checks health, child
 * components and named root objects. The traced numbers assume 100 starting health, a 55-damage
 * shot, a 1 s base block cooldown, and one near x = -5 with two at (5, 1).
 */
using UnityEngine;
using Xunit;

namespace JojoCards.Tests
{
    /// <summary>Green Green Grass Of Home.</summary>
    public class GreenGreenGrassOfHomeTests : GameTest
    {
        [Fact]
        public void HealthFallsTowardTheShareForTheEnemysDistanceAndHealsBackWhenFar()
        {
            Pick(one, "Green Green Grass Of Home");

            // Two is 10 away: Lerp(0.05, 1, 10 / 20) = 52.5% of max health.
            Wait(1f);
            Assert.Equal(52.5f, one.data.health, 1);
            Assert.False(one.data.dead);

            // 20 or more away the share is full health again.
            At(two, 15f, 1f);
            // Healing at 40 a second for 1.5 s gives 60, enough to climb from 52.5 to the 100 cap.
            Wait(1.5f);
            Assert.Equal(100f, one.data.health, 1);
        }

        [Fact]
        public void HealthNeverDrainsUnderFivePercentEvenWithTheEnemyOnTop()
        {
            Pick(one, "Green Green Grass Of Home");
            // Two on top of one gives a distance near 0, so the share is Lerp(0.05, 1, 0) = 5% of
            // 100.
            At(two, -5f, 1f);
            Wait(3f);
            Assert.Equal(5f, one.data.health, 1);
            Assert.False(one.data.dead);
        }

        [Fact]
        public void HealingStopsAtTheShareAndADeadEnemyCountsAsFar()
        {
            Pick(one, "Green Green Grass Of Home");
            // 80 damage leaves 20, well under the 52.5 share.
            one.data.healthHandler.CallTakeDamage(new Vector2(0f, 80f), one.transform.position);
            float low = one.data.health;

            // It heals at 40 a second, up to the 52.5 share and no further.
            Wait(0.5f);
            Assert.Equal(low + 20f, one.data.health, 1);
            // Another second at 40 would reach 80, but healing stops at the 52.5 share.
            Wait(1f);
            Assert.Equal(52.5f, one.data.health, 1);

            // Two dies, and the share goes to full, so 1.5 s × 40 carries 52.5 up to 100.
            two.data.healthHandler.CallTakeDamage(new Vector2(0f, 200f), two.transform.position);
            Wait(1.5f);
            Assert.Equal(100f, one.data.health, 1);
        }

        [Fact]
        public void RemovingTheCardStopsTheDrain()
        {
            Pick(one, "Green Green Grass Of Home");
            Remove(one, "Green Green Grass Of Home");
            float health = one.data.health;
            Wait(1f);
            // Exact equality: no drain or heal at all after removal.
            Assert.Equal(health, one.data.health);
            Assert.Null(one.GetComponent<GreenGreenGrassOfHomeEffect>());
        }
    }

    /// <summary>Mandom.</summary>
    public class MandomTests : GameTest
    {
        [Fact]
        public void BlockHealsBackToTheHealthOfSixSecondsAgo()
        {
            Pick(one, "Mandom");
            // Seven seconds fill more than the 6 s of history.
            Wait(7f);
            Aim(two, -1f, 0f);
            Assert.True(Shoot(two));
            Wait(0.5f);
            // Two's 55-damage shot leaves 45.
            Assert.Equal(45f, one.data.health, 3);

            Wait(5f);
            // The block comes at about 12.5 s; 6 s earlier was before the hit, when health was
            // 100.
            Assert.True(Block(one));
            Assert.Equal(100f, one.data.health, 3);
            Assert.Single(Roots("MandomRewind"));

            // Block cooldown: 1 s base plus Mandom's 6.
            Wait(6.9f);
            Assert.False(Block(one));
            Wait(0.2f);
            Assert.True(Block(one));
        }

        [Fact]
        public void RewindTakesTheSampleNearestSixSecondsAgo()
        {
            Pick(one, "Mandom");
            Wait(7f);
            one.data.healthHandler.CallTakeDamage(new Vector2(0f, 30f), one.transform.position);
            // Health is 70 from 7 s and 40 from 8 s.
            Wait(1f);
            one.data.healthHandler.CallTakeDamage(new Vector2(0f, 30f), one.transform.position);

            // 6 s before the block lies between the two hits: 70, not the 100 of 7 s ago.
            Wait(5.5f);
            // Blocking at 13.5 s looks back to 7.5 s, which is in the 70 stretch.
            Assert.True(Block(one));
            Assert.Equal(70f, one.data.health, 3);
        }

        [Fact]
        public void BlockNeverLowersHealth()
        {
            Pick(one, "Mandom");
            one.data.healthHandler.CallTakeDamage(new Vector2(0f, 50f), one.transform.position);
            // At 6.5 s the sample 6 s back holds 50, while Heal below brings health to 90.
            Wait(6.5f);
            one.data.healthHandler.Heal(40f);

            // The old 50 is lower than the current 90, so the block leaves health alone and shows
            // nothing.
            Assert.True(Block(one));
            Assert.Equal(90f, one.data.health, 3);
            Assert.Empty(Roots("MandomRewind"));
            Assert.Empty(Roots("MandomAnnounce"));
        }

        [Fact]
        public void BlockClearsTheHistory()
        {
            Pick(one, "Mandom");
            // No extra cooldown, so a second block can come before 6 s of new history.
            one.data.block.cdAdd = 0f;
            Wait(7f);
            // 40 damage leaves 60, and the block returns health to the 100 of 6 s ago.
            one.data.healthHandler.CallTakeDamage(new Vector2(0f, 40f), one.transform.position);
            Assert.True(Block(one));
            Assert.Equal(100f, one.data.health, 3);

            // Only samples after that block remain, all at 60: the 100 of 6 s ago is gone.
            one.data.healthHandler.CallTakeDamage(new Vector2(0f, 40f), one.transform.position);
            Wait(2f);
            Assert.True(Block(one));
            // Only 2 s of history exists, all at 60, so the rewind gives 60 rather than 100.
            Assert.Equal(60f, one.data.health, 3);
        }

        [Fact]
        public void RemovingTheCardUnhooksTheBlock()
        {
            Pick(one, "Mandom");
            Wait(7f);
            one.data.healthHandler.CallTakeDamage(new Vector2(0f, 40f), one.transform.position);
            Remove(one, "Mandom");
            // Removal unhooks the block, so health stays at 60 instead of rewinding to 100.
            Assert.True(Block(one));
            Assert.Equal(60f, one.data.health, 3);
        }
    }

    /// <summary>Purple Haze.</summary>
    public class PurpleHazeTests : GameTest
    {
        [Fact]
        public void LeavingTheCloudPoisonsThreeEveryPointFourSecondsForFourSeconds()
        {
            Pick(one, "Purple Haze");
            // At x = -4, two stands 1 from one, inside the cloud made at the block.
            At(two, -4f, 1f);
            Assert.True(Block(one));
            Assert.Single(Roots("PurpleHazeCloud"));
            Wait(0.1f);

            At(two, 5f, 1f);
            // The poison is added as soon as two leaves the cloud.
            Wait(0.05f);
            Assert.NotNull(two.GetComponent<PurpleHazePoison>());
            Wait(0.4f);
            // The first tick of 3 has come by 0.45 s after leaving.
            Assert.Equal(97f, two.data.health, 3);
            Wait(4f);
            // Four seconds of ticks every 0.4 s: 10 × 3 = 30, leaving 70, after which the poison
            // and its drips are removed.
            Assert.Equal(70f, two.data.health, 3);
            Assert.Null(two.GetComponent<PurpleHazePoison>());
            Assert.Null(two.transform.Find("PurpleHazeDrips"));
        }

        [Fact]
        public void ThoseStillInsideArePoisonedAtTheEndAndTheCloudGoes()
        {
            Pick(one, "Purple Haze");
            Assert.True(Block(one));
            // One stands inside its own cloud and is not poisoned before the 5 s end.
            Wait(4.9f);
            Assert.Null(one.GetComponent<PurpleHazePoison>());

            Wait(0.2f);
            Assert.Empty(Roots("PurpleHazeCloud"));
            Assert.NotNull(one.GetComponent<PurpleHazePoison>());
            // Two stood outside the whole time.
            Assert.Null(two.GetComponent<PurpleHazePoison>());
            Assert.Equal(100f, two.data.health);
        }

        [Fact]
        public void PoisoningAgainRestartsRatherThanStacks()
        {
            Pick(one, "Purple Haze");
            At(two, -4f, 1f);
            Assert.True(Block(one));
            Wait(0.6f);
            At(two, 5f, 1f);
            // The first poison has run about 2 s, or 5 ticks.
            Wait(2f);

            // Back in and out again, while the first poison still runs.
            At(two, -4f, 1f);
            Wait(0.1f);
            At(two, 5f, 1f);
            Wait(0.1f);
            // Leaving again restarts the poison on the same single component instead of adding
            // another.
            Assert.Single(two.GetComponentsInChildren<PurpleHazePoison>());

            // A stacked or unrestarted poison would be over or doubled by now.
            Wait(3.5f);
            Assert.NotNull(two.GetComponent<PurpleHazePoison>());
            Wait(1f);
            Assert.Null(two.GetComponent<PurpleHazePoison>());
            // 5 ticks before the restart plus 10 after gives 15 × 3 = 45.
            Assert.Equal(100f - 3f * 15f, two.data.health, 3);
            Assert.Null(two.transform.Find("PurpleHazeDrips"));
        }

        [Fact]
        public void BlockCooldownIsThreeMoreSeconds()
        {
            Pick(one, "Purple Haze");
            Assert.True(Block(one));
            // 1 + 3 = 4 s: refused at 3.9 s, accepted at 4.1 s.
            Wait(3.9f);
            Assert.False(Block(one));
            Wait(0.2f);
            Assert.True(Block(one));
            // The first cloud's 5 s have not run out, so two clouds exist together.
            Assert.Equal(2, Roots("PurpleHazeCloud").Length);
        }

        [Fact]
        public void BlockCooldownAddsToOtherCardsAndGoesWithTheCard()
        {
            Pick(one, "Mandom");
            Pick(one, "Purple Haze");
            // Mandom's 6 plus Purple Haze's 3 gives 9; removing Purple Haze takes back only its
            // own 3.
            Assert.Equal(9f, one.data.block.cdAdd, 3);
            Remove(one, "Purple Haze");
            Assert.Equal(6f, one.data.block.cdAdd, 3);
        }
    }
}
