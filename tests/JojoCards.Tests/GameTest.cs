using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

// The engine stand-in's scene is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JojoCards.Tests
{
    /// <summary>
    /// Goes the way the host goes: a fresh arena with player one at (-5, 1) and player two at
    /// (5, 1), the plugin loaded through the BepInEx stand-in, a frame for its Start, and the
    /// game-start hooks. Every test ends with no exception thrown inside a frame.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly Player one;
        protected readonly Player two;

        protected GameTest()
        {
            Engine.Reset();
            UnityEngine.Random.InitState(7);
            Player[] players = Arena.Build(new Vector2(-5f, 1f), new Vector2(5f, 1f));
            one = players[0];
            two = players[1];
            PluginLoader.Load(Assembly.Load("JojoCards"));
            Engine.Step();
            GameModeManager.RunHooks(GameModeHooks.HookGameStart);
        }

        public void Dispose() => Assert.Empty(Engine.Errors);

        /// <summary>A pick takes a frame, so the card's effect has started when it returns.</summary>
        protected static void Pick(Player player, string title)
        {
            Assert.True(CardChoice.instance.Pick(player, title), "pick " + title);
            Engine.Step();
        }

        protected static void Remove(Player player, string title)
        {
            CardInfo card = player.data.currentCards.First(c => c.CardName == title);
            Assert.True(card.GetComponent<ApplyCardStats>().RemoveFrom(player));
            Engine.Step();
        }

        protected static void PickStart() => GameModeManager.RunHooks(GameModeHooks.HookPickStart);

        protected static void Wait(float seconds) => Engine.Run(seconds);

        protected static bool Shoot(Player player) => player.data.weaponHandler.gun.TryShoot();

        protected static bool Block(Player player) => player.data.block.TryBlock();

        protected static void At(Player player, float x, float y) => player.transform.position = new Vector3(x, y, 0f);

        protected static void Aim(Player player, float x, float y) => player.data.input.aimDirection = new Vector3(x, y, 0f);

        protected static void Stick(Player player, float x) => player.data.input.stick = new Vector3(x, 0f, 0f);

        protected static bool Holds(Player player, string title) => player.data.currentCards.Any(c => c.CardName == title);

        /// <summary>Live objects with this name at the root of the scene.</summary>
        protected static GameObject[] Roots(string name) => Engine.RootObjects().Where(o => o.name == name).ToArray();

        protected static int Ammo(Player player) => player.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>().Current;
    }
}
