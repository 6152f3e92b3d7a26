// Stand-in for the host game's own player types, a plain stand-in that lets the plugin's code run:
// health, damage and knockback, stun, stats, input and the sideways movement step.
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public CharacterData data;
}

public class PlayerManager
{
    public static PlayerManager instance;

    public Player[] players = new Player[0];
}

public class CharacterData : MonoBehaviour
{
    public const float MoveSpeed = 10f;

    public Player player;
    public float health = 100f;
    public float MaxHealth = 100f;
    public bool dead;
    public HealthHandler healthHandler;
    public Block block;
    public WeaponHandler weaponHandler;
    public CharacterStatModifiers stats;
    public GeneralInput input;
    public StunHandler stunHandler;

    /// <summary>The cards this player holds, in the order they came.</summary>
    public List<CardInfo> currentCards = new List<CardInfo>();

    // The movement step: sideways at the stick's x, and knockback that damps out over a second.
    private void FixedUpdate()
    {
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        if (body != null) body.velocity *= Mathf.Max(0f, 1f - 3f * Time.deltaTime);
        if (dead || stunHandler.IsStunned) return;
        transform.position += new Vector3(input.direction.x * stats.movementSpeed * MoveSpeed * Time.deltaTime, 0f, 0f);
    }
}

public class HealthHandler : MonoBehaviour
{
    /// <summary>The fixed mass that knockback is divided by.</summary>
    public const float PlayerMass = 500f;

    public enum DamageSource
    {
        Normal
    }

    private CharacterData Data => GetComponent<CharacterData>();

    /// <summary>Takes the vector's length off health; at 0 or less the player is dead.</summary>
    public void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, DamageSource source = DamageSource.Normal)
    {
        CharacterData data = Data;
        if (data.dead) return;
        data.health -= damage.magnitude;
        if (data.health <= 0f) data.dead = true;
    }

    public void Heal(float healAmount)
    {
        CharacterData data = Data;
        data.health = Mathf.Min(data.MaxHealth, data.health + healAmount);
    }

    /// <summary>A blocking player ignores the force unless ignoreBlock is set.</summary>
    public void CallTakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Force, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        if (Data.block.IsBlocking() && !ignoreBlock) return;
        GetComponent<Rigidbody2D>().velocity += force / PlayerMass;
    }
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float movementSpeed = 1f;
    public float gravity = 1f;
}

public class GeneralInput : MonoBehaviour
{
    public Vector3 direction;
    public Vector3 aimDirection;

    /// <summary>The stick that the host set for this player.</summary>
    public Vector3 stick;

    private void Update() => direction = stick;
}

public class StunHandler : MonoBehaviour
{
    /// <summary>Seconds of stun left.</summary>
    public float stunTime;

    public bool IsStunned => stunTime > 0f;

    /// <summary>No moving, shooting or blocking for the given seconds; a shorter stun adds nothing.</summary>
    public void AddStun(float seconds) => stunTime = Mathf.Max(stunTime, seconds);

    private void Update() => stunTime = Mathf.Max(0f, stunTime - Time.deltaTime);
}

public class Gravity : MonoBehaviour
{
}
