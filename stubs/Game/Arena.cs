// Stand-in for the host game's level and players, for the host example and the tests: ground whose
// top is y = 0, walls at x = -30 and 30, the players, the player list and the draw pool.
using UnityEngine;

public static class Arena
{
    static Arena()
    {
        Engine.Resetting += () =>
        {
            PlayerManager.instance = null;
            CardChoice.instance = null;
        };
    }

    /// <summary>Builds the level with one player at each position; player i has playerID i.</summary>
    public static Player[] Build(params Vector2[] positions)
    {
        Solid("Ground", new Vector2(0f, -0.5f), new Vector2(100f, 1f));
        Solid("Wall", new Vector2(-30f, 10f), new Vector2(1f, 40f));
        Solid("Wall", new Vector2(30f, 10f), new Vector2(1f, 40f));

        var players = new Player[positions.Length];
        for (int i = 0; i < positions.Length; i++) players[i] = CreatePlayer(i, positions[i]);
        PlayerManager.instance = new PlayerManager { players = players };
        CardChoice.instance = new CardChoice();
        return players;
    }

    private static void Solid(string name, Vector2 center, Vector2 size)
    {
        var go = new GameObject(name);
        go.transform.position = center;
        go.AddComponent<BoxCollider2D>().size = size;
    }

    private static Player CreatePlayer(int id, Vector2 position)
    {
        var go = new GameObject("Player" + (id + 1));
        go.transform.position = position;
        Player player = go.AddComponent<Player>();
        CharacterData data = go.AddComponent<CharacterData>();
        data.player = player;
        data.healthHandler = go.AddComponent<HealthHandler>();
        data.stats = go.AddComponent<CharacterStatModifiers>();
        data.block = go.AddComponent<Block>();
        data.input = go.AddComponent<GeneralInput>();
        data.stunHandler = go.AddComponent<StunHandler>();
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.5f;
        data.weaponHandler = go.AddComponent<WeaponHandler>();

        var gunObject = new GameObject("Gun");
        gunObject.transform.SetParent(go.transform);
        Gun gun = gunObject.AddComponent<Gun>();
        gun.player = player;
        gun.ammo = 3;
        gun.attackSpeed = 0.3f;
        gunObject.AddComponent<GunAmmo>();
        data.weaponHandler.gun = gun;

        player.playerID = id;
        player.data = data;
        return player;
    }
}
