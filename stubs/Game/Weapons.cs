// Stand-in for the host game's gun, ammo, projectiles and block, a plain stand-in that lets the
// plugin's code run. TryShoot and TryBlock are the host's shot and block.
using System;
using UnityEngine;

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

public class Gun : MonoBehaviour
{
    /// <summary>Health taken by a damage of 1.</summary>
    public const float DamageScale = 55f;
    public const float ProjectileSpeed = 40f;

    // On a card's gun these are the factors (and the ammo) that the card gives the player's gun.
    public float damage = 1f;
    public float attackSpeed = 1f;
    public float projectileSpeed = 1f;
    public float gravity = 1f;
    public float projectileSize;
    public float reloadTime = 1f;
    public int ammo;

    public Action<GameObject> ShootPojectileAction;

    /// <summary>The player holding this gun; none on a card's gun.</summary>
    public Player player;

    private float lastShot = float.NegativeInfinity;

    /// <summary>
    /// Refused while attackSpeed seconds have not passed since the last shot (float.MaxValue means
    /// never), while stunned, dead or out of ammo. Else fires one projectile along the aim.
    /// </summary>
    public bool TryShoot()
    {
        CharacterData data = player.data;
        if (data.dead || data.stunHandler.IsStunned) return false;
        if (attackSpeed >= float.MaxValue || Time.time - lastShot < attackSpeed) return false;
        if (!GetComponentInChildren<GunAmmo>().TryUse()) return false;
        lastShot = Time.time;

        Vector2 aim = data.input.aimDirection;
        if (aim == Vector2.zero) aim = player.transform.localScale.x > 0 ? Vector2.right : Vector2.left;
        aim = aim.normalized;

        var projectile = new GameObject("Bullet");
        projectile.transform.position = player.transform.position + (Vector3)aim;
        ProjectileHit hit = projectile.AddComponent<ProjectileHit>();
        hit.ownPlayer = player;
        hit.damage = damage * DamageScale;
        Rigidbody2D body = projectile.AddComponent<Rigidbody2D>();
        body.velocity = aim * ProjectileSpeed * projectileSpeed;
        body.gravityScale = gravity;
        projectile.AddComponent<SpriteRenderer>();
        CircleCollider2D collider = projectile.AddComponent<CircleCollider2D>();
        collider.isTrigger = true;
        collider.radius = 0.1f * (1f + projectileSize);
        projectile.AddComponent<TrailRenderer>();

        ShootPojectileAction?.Invoke(projectile);
        return true;
    }
}

public class GunAmmo : MonoBehaviour
{
    private int currentAmmo;
    private float reloadTimer;

    public int Current => currentAmmo;

    private Gun Gun => GetComponent<Gun>();

    private void Start() => currentAmmo = Gun.ammo;

    internal bool TryUse()
    {
        if (currentAmmo <= 0) return false;
        currentAmmo--;
        return true;
    }

    // An empty gun reloads by itself after reloadTime.
    private void Update()
    {
        if (currentAmmo > 0) return;
        reloadTimer += Time.deltaTime;
        if (reloadTimer >= Gun.reloadTime) ReloadAmmo();
    }

    private void ReloadAmmo()
    {
        currentAmmo = Gun.ammo;
        reloadTimer = 0f;
    }
}

/// <summary>
/// Hits the first living player other than its owner within reach, ends once its centre is inside
/// a solid collider that is no player's, and ends after 5 s, not counting the time it is held
/// (kinematic). It moves only by its Rigidbody2D.
/// </summary>
public class ProjectileHit : MonoBehaviour
{
    public const float Lifetime = 5f;

    public Player ownPlayer;
    public float damage;
    private float age;

    private void Update()
    {
        if (!GetComponent<Rigidbody2D>().isKinematic) age += Time.deltaTime;
        if (age > Lifetime)
        {
            Destroy(gameObject);
            return;
        }

        float radius = GetComponent<CircleCollider2D>().WorldRadius;
        foreach (Player p in PlayerManager.instance.players)
        {
            if (p == ownPlayer || p.data.dead) continue;
            float reach = p.GetComponent<CircleCollider2D>().WorldRadius + radius;
            if (Vector2.Distance(p.transform.position, transform.position) < reach)
            {
                p.data.healthHandler.CallTakeDamage(damage * Vector2.up, transform.position, gameObject, ownPlayer);
                Destroy(gameObject);
                return;
            }
        }

        foreach (RaycastHit2D hit in Physics2D.CircleCastAll(transform.position, 0f, Vector2.zero))
        {
            if (!hit.collider.isTrigger && hit.collider.transform.root.GetComponent<Player>() == null)
            {
                Destroy(gameObject);
                return;
            }
        }
    }
}

public class BlockTrigger
{
    public enum BlockTriggerType
    {
        Default
    }
}

public class Block : MonoBehaviour
{
    /// <summary>How long a block counts as blocking.</summary>
    public const float BlockTime = 0.3f;

    public float cooldown = 1f;
    public float cdAdd;
    public Action<BlockTrigger.BlockTriggerType> BlockAction;

    private float lastBlock = float.NegativeInfinity;

    public bool IsBlocking() => Time.time - lastBlock < BlockTime;

    /// <summary>
    /// Refused while cooldown + cdAdd seconds have not passed since the last block (float.MaxValue
    /// means never), while stunned or dead.
    /// </summary>
    public bool TryBlock()
    {
        CharacterData data = GetComponent<CharacterData>();
        if (data.dead || data.stunHandler.IsStunned) return false;
        float wait = cooldown + cdAdd;
        if (wait >= float.MaxValue || Time.time - lastBlock < wait) return false;
        lastBlock = Time.time;
        BlockAction?.Invoke(BlockTrigger.BlockTriggerType.Default);
        return true;
    }
}
