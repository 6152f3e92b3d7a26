// Stand-in for the host game's cards: the card's data, the draw pool, picking a card by title, and
// applying or removing a card on a player. A plain stand-in that lets the plugin's code run.
using System.Linq;
using UnboundLib.Cards;
using UnityEngine;

public class CardInfo : MonoBehaviour
{
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare
    }

    public string CardName;
    public string description;
    public bool allowMultiple = true;
    public CardThemeColor.CardThemeColorType colorTheme;
    public Rarity rarity;
    public CardInfoStat[] stats = new CardInfoStat[0];
    public GameObject art;
}

public class CardInfoStat
{
    public enum SimpleAmount
    {
        notAssigned,
        none
    }

    public bool positive;
    public string stat;
    public string amount;
    public SimpleAmount simepleAmount;
}

public class CardThemeColor
{
    public enum CardThemeColorType
    {
        DestructiveRed,
        FirepowerYellow,
        DefensiveBlue,
        TechWhite,
        EvilPurple,
        PoisonGreen,
        MagicPink,
        ColdBlue
    }
}

public class CardChoice
{
    public static CardChoice instance;

    /// <summary>The draw pool.</summary>
    public CardInfo[] cards = new CardInfo[0];

    /// <summary>
    /// The host's pick: the card with that title from the draw pool only, refused as a second copy
    /// of a card whose allowMultiple is false.
    /// </summary>
    public bool Pick(Player player, string title)
    {
        CardInfo card = cards.FirstOrDefault(c => c.CardName == title);
        if (card == null) return false;
        if (!card.allowMultiple && player.data.currentCards.Contains(card)) return false;
        card.GetComponent<ApplyCardStats>().AddTo(player);
        return true;
    }
}

public class ApplyCardStats : MonoBehaviour
{
    /// <summary>
    /// The values on the card's own Gun reach the player's gun, the card joins the player's cards,
    /// and each CustomCard on the card's object gets OnAddCard with the player's own parts.
    /// </summary>
    public void AddTo(Player player)
    {
        Gun cardGun = GetComponent<Gun>();
        Gun gun = player.data.weaponHandler.gun;
        gun.damage *= cardGun.damage;
        gun.attackSpeed *= cardGun.attackSpeed;
        gun.reloadTime *= cardGun.reloadTime;
        gun.projectileSpeed *= cardGun.projectileSpeed;
        gun.ammo += cardGun.ammo;

        player.data.currentCards.Add(GetComponent<CardInfo>());
        foreach (CustomCard card in Cards())
            card.OnAddCard(player, gun, gun.GetComponentInChildren<GunAmmo>(), player.data, player.data.healthHandler,
                player.GetComponent<Gravity>(), player.data.block, player.data.stats);
    }

    /// <summary>Takes the card off the player and calls its OnRemoveCard; false if not held.</summary>
    public bool RemoveFrom(Player player)
    {
        if (!player.data.currentCards.Remove(GetComponent<CardInfo>())) return false;
        Gun gun = player.data.weaponHandler.gun;
        foreach (CustomCard card in Cards())
            card.OnRemoveCard(player, gun, gun.GetComponentInChildren<GunAmmo>(), player.data, player.data.healthHandler,
                player.GetComponent<Gravity>(), player.data.block, player.data.stats);
        return true;
    }

    private CustomCard[] Cards() => gameObject.components.OfType<CustomCard>().ToArray();
}
