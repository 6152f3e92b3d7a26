// The host example: builds the arena with two players, loads the plugin through the BepInEx
// stand-in, lets its Start build the cards, runs the game-start hooks, then reads commands from
// standard input, one a line, and prints what each did.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnboundLib.GameModes;
using UnityEngine;

// Both players live in this array in the order Arena.Build returns them, and PlayerOf maps a
// command's 1-based player number onto it.
Player[] players = Arena.Build(new Vector2(-5f, 1f), new Vector2(5f, 1f));
// The plugin assembly is loaded by its simple name, JojoCards.
PluginLoader.Load(Assembly.Load("JojoCards"));
Engine.Step();
// The game-start hooks run once, before any command is read.
GameModeManager.RunHooks(GameModeHooks.HookGameStart);
// Prints every card name in the draw pool once, at start-up.
Console.WriteLine("Draw pool: " + string.Join(", ", CardChoice.instance.cards.Select(c => c.CardName)));

string line;
// Reading stops at the end of input, so a piped script runs to its last line and the program then
// ends.
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    // Blank lines and lines starting with # are skipped without being echoed, so a script can
    // carry notes.
    if (line.Length == 0 || line.StartsWith("#")) continue;
    Console.WriteLine("> " + line);
    try
    {
        // Splitting drops empty entries, so several spaces between words do no harm.
        Console.WriteLine(Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
    }
    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
    {
        Console.WriteLine("Not understood: " + e.Message);
    }
}

// A pick or a removal takes a frame, so the card's effect starts, or goes, before the next command.
string Run(string[] words)
{
    // Everything after the player number, rejoined with single spaces, is the card name: "pick 1
    // Sky High" gives rest "Sky High".
    string rest = string.Join(" ", words.Skip(2));
    switch (words[0])
    {
        case "pick":
            // A refused pick returns at once and does not step a frame.
            if (!CardChoice.instance.Pick(PlayerOf(words[1]), rest)) return $"Refused: player {words[1]} can't pick {rest}.";
            Engine.Step();
            return $"Player {words[1]} picks {rest}.";
        case "remove":
            // The card is matched by exact, case-sensitive name among the held cards; if the
            // player holds several with that name, the first one is taken.
            CardInfo held = PlayerOf(words[1]).data.currentCards.FirstOrDefault(c => c.CardName == rest);
            if (held == null || !held.GetComponent<ApplyCardStats>().RemoveFrom(PlayerOf(words[1]))) return $"Refused: player {words[1]} holds no {rest}.";
            Engine.Step();
            return $"Player {words[1]} loses {rest}.";
        case "round":
            GameModeManager.RunHooks(GameModeHooks.HookPickStart);
            // The pick-start hooks run before the hands are listed, so the listing shows each hand
            // as it stands after those hooks.
            return "Pick phase started; " + string.Join("; ", players.Select(p => $"player {p.playerID + 1} holds {Cards(p)}"));
        case "at":
            // VectorOf reads words 2 and 3 as x and y, so "at 2 -3 1" puts player 2 at (-3, 1).
            PlayerOf(words[1]).transform.position = VectorOf(words);
            return $"Player {words[1]} is at {PlayerOf(words[1]).transform.position}.";
        case "aim":
            PlayerOf(words[1]).data.input.aimDirection = VectorOf(words);
            return $"Player {words[1]} aims along {VectorOf(words)}.";
        case "move":
            PlayerOf(words[1]).data.input.stick = VectorOf(words);
            return $"Player {words[1]}'s stick points along {VectorOf(words)}.";
        case "key":
            // Enum.Parse needs an exact KeyCode name; an unknown name throws ArgumentException,
            // which the loop reports.
            var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]);
            // Only the word down holds the key; any other third word lets it go.
            Input.SetKey(key, words[2] == "down");
            return $"Key {key} is {(words[2] == "down" ? "held" : "let go")}.";
        case "shoot":
            return PlayerOf(words[1]).data.weaponHandler.gun.TryShoot()
                ? $"Player {words[1]} shoots."
                : $"Refused: player {words[1]} can't shoot now.";
        case "block":
            return PlayerOf(words[1]).data.block.TryBlock()
                ? $"Player {words[1]} blocks."
                : $"Refused: player {words[1]} can't block now.";
        case "wait":
            // The seconds are parsed with the invariant culture, so 0.5 reads the same under every
            // locale.
            Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
            return $"Time is {Time.time:0.00} s.";
        case "status":
            return string.Join(Environment.NewLine, players.Select(Status)) + Environment.NewLine + "Scene: " +
                string.Join(", ", Engine.RootObjects().Where(o => o.activeSelf).GroupBy(o => o.name).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key));
        default:
            return "Unknown command: " + words[0];
    }
}

Player PlayerOf(string word)
{
    // Player numbers are 1-based: "1" gives players[0]. With two players, "0" or "3" throws
    // ArgumentException, and a non-number throws FormatException.
    int index = int.Parse(word) - 1;
    if (index < 0 || index >= players.Length) throw new ArgumentException("no player " + word);
    return players[index];
}

// This needs words 2 and 3; a shorter command throws IndexOutOfRangeException, which the loop
// reports.
Vector2 VectorOf(string[] words) =>
    new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture));

string Cards(Player p) => p.data.currentCards.Count == 0 ? "no cards" : string.Join(", ", p.data.currentCards.Select(c => c.CardName));

string Status(Player p)
{
    CharacterData d = p.data;
    Gun gun = d.weaponHandler.gun;
    // Ammo is read from the first GunAmmo found under the gun.
    GunAmmo ammo = gun.GetComponentInChildren<GunAmmo>();
    // Block cooldown prints as the base value plus the added part, so a holder of 20th Century Boy
    // shows "+ 5". Transform is left out of the components list.
    return $"Player {p.playerID + 1}: health {d.health:0.#}/{d.MaxHealth:0.#}{(d.dead ? ", dead" : "")}, at {p.transform.position}, " +
        $"velocity {p.GetComponent<Rigidbody2D>().velocity}, movementSpeed {d.stats.movementSpeed:0.##}, ammo {ammo.Current}/{gun.ammo}, " +
        $"attackSpeed {Number(gun.attackSpeed)}, block cooldown {Number(d.block.cooldown)} + {d.block.cdAdd:0.##}, stun {d.stunHandler.stunTime:0.##} s" +
        Environment.NewLine + $"  cards: {Cards(p)}" +
        Environment.NewLine + "  components: " + string.Join(", ", p.GetComponentsInChildren<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name));
}

// float.MaxValue, which TwentiethCenturyBoyEffect gives attackSpeed while hard, prints as "never"
// instead of a huge number.
static string Number(float f) => f >= float.MaxValue ? "never" : f.ToString("0.##", CultureInfo.InvariantCulture);
