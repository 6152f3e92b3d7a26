/*
 * Checks the plugin end to end through the game test fixture. Loading the assembly builds the card
 * pool and logs a line. The game start hook then takes the two combo cards out of the pool. Pick
 * start turns a held pair into its combo card, and only once. Removing a card takes its stats,
 * components and sprites back off the player.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

namespace JojoCards.Tests
{
    /// <summary>The plugin's start, game start, pick start and removing a card.</summary>
    public class PluginTests : GameTest
    {
        [Fact]
        public void StartBuildsTheCardsAddsTheHooksAndLogs()
        {
            // The engine is reset and the arena rebuilt first, so this test loads the plugin into
            // a fresh world.
            Engine.Reset();
            Arena.Build(new Vector2(-5f, 1f));
            // The load message goes to standard output, so the console is pointed at a buffer for
            // the load and one step.
            var log = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(log);
            try
            {
                PluginLoader.Load(Assembly.Load("JojoCards"));
                Engine.Step();
            }
            finally
            {
                // Restored in finally, so a failing load still leaves later tests writing to the
                // real console.
                Console.SetOut(stdout);
            }

            Assert.Contains("[Info: Jojo Cards] Jojo Cards loaded!", log.ToString());
            // The pool holds 24 distinct card titles after loading.
            Assert.Equal(24, CardChoice.instance.cards.Select(c => c.CardName).Distinct().Count());
            GameModeManager.RunHooks(GameModeHooks.HookGameStart);
            // After the game start hook the pool has 22 entries, which is the 24 minus the two
            // combo cards checked in the next test.
            Assert.Equal(22, CardChoice.instance.cards.Length);
        }

        [Fact]
        public void GameStartTakesTheComboCardsOutOfThePool()
        {
            // The fixture's pool has already been through game start, so neither combo title is
            // offered and picking either by name is refused.
            string[] titles = CardChoice.instance.cards.Select(c => c.CardName).ToArray();
            Assert.DoesNotContain("Ultimate Life Form", titles);
            Assert.DoesNotContain("Gold Experience Requiem", titles);
            Assert.False(CardChoice.instance.Pick(one, "Ultimate Life Form"));
            Assert.False(CardChoice.instance.Pick(one, "Gold Experience Requiem"));
        }

        [Fact]
        public void PickStartMakesStoneMaskAndAjaTheUltimateLifeFormOnce()
        {
            Pick(one, "Stone Mask");
            Pick(one, "Red Stone of Aja");
            float maxBefore = one.data.MaxHealth;
            float damageBefore = one.data.weaponHandler.gun.damage;
            // Damage is taken before pick start so the next asserts can show that the combo heals
            // to its new maximum, not just raises it.
            one.data.healthHandler.CallTakeDamage(new Vector2(0f, 30f), one.transform.position);

            PickStart();
            Assert.True(Holds(one, "Ultimate Life Form"));
            // Example: with 170 max health from Stone Mask, the combo gives 1170 max health and
            // 1.8 times the damage.
            Assert.Equal(maxBefore + 1000f, one.data.MaxHealth, 3);
            Assert.Equal(one.data.MaxHealth, one.data.health, 3);
            Assert.Equal(damageBefore * 1.8f, one.data.weaponHandler.gun.damage, 3);

            // A second pick start with the same pair grants nothing new, so max health is not
            // raised twice.
            PickStart();
            Assert.Single(one.data.currentCards, c => c.CardName == "Ultimate Life Form");
            Assert.Equal(maxBefore + 1000f, one.data.MaxHealth, 3);

            // Removal restores max health, health and damage to their values from before the
            // combo.
            Remove(one, "Ultimate Life Form");
            Assert.Equal(maxBefore, one.data.MaxHealth, 3);
            Assert.Equal(maxBefore, one.data.health, 3);
            Assert.Equal(damageBefore, one.data.weaponHandler.gun.damage, 3);
        }

        [Fact]
        public void PickStartGrantsNothingWithOnlyOneHalf()
        {
            Pick(one, "Stone Mask");
            // The halves are split between two players, so neither player holds a full pair.
            Pick(two, "Beetle Arrow");
            PickStart();
            Assert.False(Holds(one, "Ultimate Life Form"));
            Assert.False(Holds(two, "Gold Experience Requiem"));
            Assert.Null(one.GetComponent<UltimateLifeFormEffect>());
        }

        [Fact]
        public void PickStartMakesGoldExperienceAndBeetleArrowRequiem()
        {
            Pick(one, "Gold Experience");
            Pick(one, "Beetle Arrow");
            PickStart();
            Assert.True(Holds(one, "Gold Experience Requiem"));

            // Requiem's aura launches a close enemy away.
            At(two, -2f, 1f);
            // The enemy stands 3 to the right of one's -5, so a launch shows as a rightward
            // velocity and a position past -2.
            Wait(0.1f);
            Assert.True(two.GetComponent<Rigidbody2D>().velocity.x > 5f);
            Assert.True(two.transform.position.x > -2f);
        }

        [Fact]
        public void RemovingACardTakesItsEffectOff()
        {
            Pick(one, "Stone Mask");
            Assert.NotNull(one.GetComponent<StoneMaskEffect>());
            Remove(one, "Stone Mask");
            Assert.False(Holds(one, "Stone Mask"));
            Assert.Null(one.GetComponent<StoneMaskEffect>());
            Assert.Empty(one.GetComponentsInChildren<SpriteRenderer>());
        }
    }
}
