/*
 * Registers the mod's cards and game-mode hooks so that two cards are only ever granted, never
 * drawn. Start builds each card type and keeps the built CardInfo for Ultimate Life Form and Gold
 * Experience Requiem in static fields. At each game start, both cards are stripped by name from
 * the shared card-choice pool. At each pick phase, a player carrying both required effect
 * components is handed the matching card and tagged with its effect component.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnboundLib.Cards;
using UnboundLib.GameModes;

namespace JojoCards
{
    // ============================================================
    //  PLUGIN ENTRY POINT
    // ============================================================
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInDependency("pykess.rounds.plugins.moddingutils")]
    [BepInPlugin("com.cardmaker.jojocards", "Jojo Cards", "1.0.0")]
    [BepInProcess("Rounds.exe")]
    public class JojoCards : BaseUnityPlugin
    {
        /// <summary>
        /// Builds twenty-four card types, then hooks game start and pick start; the hooks rely on
        /// the static card fields filled in by the build callbacks here.
        /// </summary>
        private void Start()
        {
            CustomCard.BuildCard<EchoesACT1>();
            CustomCard.BuildCard<EchoesACT3>();
            CustomCard.BuildCard<KillerQueen>();
            CustomCard.BuildCard<StoneMask>();
            CustomCard.BuildCard<Hamon>();
            CustomCard.BuildCard<HamonBubbles>();
            CustomCard.BuildCard<ClackerBoomerang>();
            CustomCard.BuildCard<RedStoneOfAja>();
            // The callback stores the built CardInfo so OnPickStart can add it later; while the
            // field is null, that grant is skipped.
            CustomCard.BuildCard<UltimateLifeForm>(c => UltimateLifeFormCard = c);
            CustomCard.BuildCard<GoldExperience>();
            CustomCard.BuildCard<BeetleArrow>();
            CustomCard.BuildCard<GoldExperienceRequiem>(c => GoldExperienceRequiemCard = c);
            CustomCard.BuildCard<TheWorld>();
            CustomCard.BuildCard<NovemberRain>();
            CustomCard.BuildCard<SmoothOperators>();
            CustomCard.BuildCard<HierophantGreen>();
            CustomCard.BuildCard<WonderOfU>();
            CustomCard.BuildCard<FunFunFun>();
            CustomCard.BuildCard<TalkingHead>();
            CustomCard.BuildCard<GreenGreenGrassOfHome>();
            CustomCard.BuildCard<Mandom>();
            CustomCard.BuildCard<TwentiethCenturyBoy>();
            CustomCard.BuildCard<PurpleHaze>();
            CustomCard.BuildCard<SkyHigh>();

            GameModeManager.AddHook(GameModeHooks.HookGameStart, OnGameStart);
            GameModeManager.AddHook(GameModeHooks.HookPickStart, OnPickStart);

            Logger.LogInfo("Jojo Cards loaded!");
        }

        public static CardInfo UltimateLifeFormCard;
        public static CardInfo GoldExperienceRequiemCard;

        /// <summary>
        /// Matching is by display name, so a card whose CardName differs from these exact strings
        /// would remain drawable.
        /// </summary>
        IEnumerator OnGameStart(IGameModeHandler gm)
        {
            // The pool array is copied into a list for RemoveAll, then written back as a new
            // array.
            List<CardInfo> cards = CardChoice.instance.cards.ToList();
            cards.RemoveAll(c => c.CardName == "Ultimate Life Form");
            cards.RemoveAll(c => c.CardName == "Gold Experience Requiem");
            CardChoice.instance.cards = cards.ToArray();
            yield return null;
        }

        IEnumerator OnPickStart(IGameModeHandler gm)
        {
            foreach (Player p in PlayerManager.instance.players)
            {
                // Requires both Stone Mask and Red Stone of Aja effects, and no existing Ultimate
                // Life Form effect.
                if (p.GetComponent<StoneMaskEffect>() != null && p.GetComponent<RedStoneOfAjaEffect>() != null && p.GetComponent<UltimateLifeFormEffect>() == null && UltimateLifeFormCard != null)
                {
                    ModdingUtils.Utils.Cards.instance.AddCardToPlayer(p, UltimateLifeFormCard, false, "", 2f, 0f, true);
                    // Adding the effect component makes the null check above fail on later picks,
                    // so each player gets this card once.
                    p.gameObject.AddComponent<UltimateLifeFormEffect>();
                }
                if (p.GetComponent<GoldExperienceEffect>() != null && p.GetComponent<BeetleArrowEffect>() != null && p.GetComponent<GoldExperienceRequiemEffect>() == null && GoldExperienceRequiemCard != null)
                {
                    ModdingUtils.Utils.Cards.instance.AddCardToPlayer(p, GoldExperienceRequiemCard, false, "", 2f, 0f, true);
                    p.gameObject.AddComponent<GoldExperienceRequiemEffect>();
                }
            }
            yield return null;
        }
    }
}
