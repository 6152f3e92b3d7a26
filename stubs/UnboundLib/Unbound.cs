// Stand-in for UnboundLib: a small working replacement for the parts the plugin calls. Delayed
// actions, reflection helpers, the card base and the game-mode hooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnboundLib
{
    public class Unbound : MonoBehaviour
    {
        private static Unbound instance;
        private readonly List<(int frame, Action action)> pending = new List<(int, Action)>();

        /// <summary>Made on first use, and again after the scene was reset.</summary>
        public static Unbound Instance => instance != null ? instance : instance = new GameObject("Unbound").AddComponent<Unbound>();

        /// <summary>Runs the action in the Update of the frame that many frames from now.</summary>
        public void ExecuteAfterFrames(int frames, Action action) => pending.Add((Time.frameCount + frames, action));

        private void Update()
        {
            foreach (var due in pending.Where(p => p.frame <= Time.frameCount).ToList())
            {
                pending.Remove(due);
                due.action();
            }
        }
    }

    public static class ExtensionMethods
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static object InvokeMethod(this object obj, string methodName, params object[] arguments)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(methodName, Members | BindingFlags.DeclaredOnly);
                if (method != null) return method.Invoke(obj, arguments);
            }
            throw new MissingMethodException(obj.GetType().Name, methodName);
        }

        public static object GetFieldValue(this object obj, string fieldName)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(fieldName, Members | BindingFlags.DeclaredOnly);
                if (field != null) return field.GetValue(obj);
            }
            throw new MissingFieldException(obj.GetType().Name, fieldName);
        }
    }
}

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        public virtual void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }

        public abstract void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats);

        public virtual void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract GameObject GetCardArt();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardInfoStat[] GetStats();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();

        /// <summary>
        /// Makes the card's object, lets the card set it up, fills its CardInfo, adds it to the draw
        /// pool, then hands the CardInfo to the callback.
        /// </summary>
        public static void BuildCard<T>(Action<CardInfo> callback = null) where T : CustomCard
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            CardInfo info = go.AddComponent<CardInfo>();
            Gun gun = go.AddComponent<Gun>();
            ApplyCardStats cardStats = go.AddComponent<ApplyCardStats>();
            CharacterStatModifiers statModifiers = go.AddComponent<CharacterStatModifiers>();
            Block block = go.AddComponent<Block>();
            T card = go.AddComponent<T>();
            card.SetupCard(info, gun, cardStats, statModifiers, block);

            info.CardName = card.GetTitle();
            info.description = card.GetDescription();
            info.rarity = card.GetRarity();
            info.stats = card.GetStats();
            info.colorTheme = card.GetTheme();
            info.art = card.GetCardArt();
            CardChoice.instance.cards = CardChoice.instance.cards.Concat(new[] { info }).ToArray();
            callback?.Invoke(info);
        }
    }
}

namespace UnboundLib.GameModes
{
    public interface IGameModeHandler
    {
    }

    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart";
        public const string HookPickStart = "PickStart";
    }

    public static class GameModeManager
    {
        private static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> hooks =
            new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();

        static GameModeManager()
        {
            Engine.Resetting += () => hooks.Clear();
        }

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (!hooks.ContainsKey(key)) hooks[key] = new List<Func<IGameModeHandler, IEnumerator>>();
            hooks[key].Add(action);
        }

        /// <summary>The host's call: runs every hook of the key to its end, one frame for each yield.</summary>
        public static void RunHooks(string key)
        {
            if (!hooks.TryGetValue(key, out var list)) return;
            foreach (var hook in list.ToList())
            {
                IEnumerator routine = hook(null);
                while (routine.MoveNext()) Engine.Step();
            }
        }
    }
}
