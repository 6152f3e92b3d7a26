using UnityEngine;
using System.Collections.Generic;

namespace JojoCards
{
	/*
	 * Echoes ACT3 - THREE FREEZE
	 * Player creates gravity aura that slows and pushes down enemies
	 */
	public class EchoesACT3Effect : MonoBehaviour
	{
		private Player player;
		private float auraRadius = 8f;
		private float pushDownForce = 30000f;
		/// <summary>
		/// Entering enemies keep 0.2 of their speed.
		/// </summary>
		private float slowMultiplier = 0.2f; // 80% speed reduction

		private GameObject auraVisual;
		private SpriteRenderer auraSprite;
		private SpriteRenderer innerAuraSprite;

		// track original speeds to restore
		private Dictionary<Player, float> originalSpeeds = new Dictionary<Player, float>();
		
		// track floating visuals on enemies
		private Dictionary<Player, GravityLinesVisual> activeVisuals = new Dictionary<Player, GravityLinesVisual>();
		
		// track affected players so we can restore even if code runs out of order
		private HashSet<Player> affectedPlayers = new HashSet<Player>();

		private void Start()
		{
			player = GetComponent<Player>();
			CreateAuraVisual();
		}

		private void CreateAuraVisual()
	{
		auraVisual = new GameObject("EchoesAura");
		// Parented to the player so the aura follows without per-frame positioning.
		auraVisual.transform.SetParent(player.transform);
		auraVisual.transform.localPosition = Vector3.zero;

		// outer aura circle
		auraSprite = auraVisual.AddComponent<SpriteRenderer>();
		auraSprite.sprite = CreateCircleSprite();
		auraSprite.color = new Color(0f, 1f, 0.3f, 0.015f); // very faint green
		auraSprite.sortingOrder = -1;
		auraVisual.transform.localScale = Vector3.one * auraRadius * 2f;

		// outer edge ring
		GameObject ringObj = new GameObject("AuraRing");
		ringObj.transform.SetParent(auraVisual.transform);
		ringObj.transform.localPosition = Vector3.zero;
		ringObj.transform.localScale = Vector3.one;
		SpriteRenderer ringSr = ringObj.AddComponent<SpriteRenderer>();
		ringSr.sprite = CreateRingSprite();
		ringSr.color = new Color(0f, 1f, 0.3f, 0.06f);
		ringSr.sortingOrder = -1;

		// inner pulsing core
		GameObject innerObj = new GameObject("InnerGlow");
		innerObj.transform.SetParent(auraVisual.transform);
		innerObj.transform.localPosition = Vector3.zero;
		innerObj.transform.localScale = Vector3.one * 0.5f;
		innerAuraSprite = innerObj.AddComponent<SpriteRenderer>();
		innerAuraSprite.sprite = CreateCircleSprite();
		innerAuraSprite.color = new Color(0f, 1f, 0.3f, 0.025f); // very faint green
		innerAuraSprite.sortingOrder = -1;
	}

	private void Update()
	{
		// check if we should clean up
		if (player == null || player.data.dead)
		{
			RestoreAllSpeeds();
			RemoveAllVisuals();
			if (auraVisual != null)
			{
				auraVisual.SetActive(false);
			}
			return;
		}

		// make sure aura is visible
		if (auraVisual != null && !auraVisual.activeSelf)
		{
			auraVisual.SetActive(true);
		}

		// pulse the aura radius
		float pulse = 1f + Mathf.Sin(Time.time * 2f) * 0.05f; // subtle pulse, 5% variation
		auraVisual.transform.localScale = Vector3.one * auraRadius * 2f * pulse;

		// update outer aura color
		if (auraSprite != null)
		{
			// Alpha swings between 0.01 and 0.02.
			float alpha = 0.015f + Mathf.Sin(Time.time * 3f) * 0.005f;
			auraSprite.color = new Color(0f, 1f, 0.3f, alpha);
		}

		// update inner glow
		if (innerAuraSprite != null)
		{
			// Relative to the aura, 0.4 to 0.6.
			float innerPulse = 0.5f + Mathf.Sin(Time.time * 4f) * 0.1f;
			innerAuraSprite.transform.localScale = Vector3.one * innerPulse;
		}

		// find all enemies in range
		HashSet<Player> currentlyInRange = new HashSet<Player>();
		foreach (Player enemy in PlayerManager.instance.players)
		{
			// Dead enemies are left out of currentlyInRange, so the cleanup below restores them.
			if (enemy == player || enemy.data.dead) continue;
			
			float distance = Vector2.Distance(enemy.transform.position, player.transform.position);

			if (distance <= auraRadius)
			{
				currentlyInRange.Add(enemy);
				
				// if first time entering, store speed and apply effects
				if (!affectedPlayers.Contains(enemy))
				{
					if (!originalSpeeds.ContainsKey(enemy))
					{
						originalSpeeds[enemy] = enemy.data.stats.movementSpeed;
					}
					// apply slow via multiplier - this modifies the stat directly
					enemy.data.stats.movementSpeed *= slowMultiplier;
					affectedPlayers.Add(enemy);
					
					// add visual effect to enemy
					AddGravityVisual(enemy);
				}

				// add downward force (make them sink/fall)
				float forceStrength = 1f - (distance / auraRadius); // stronger closer to center
				Vector2 pushDown = Vector2.down * pushDownForce * forceStrength * Time.deltaTime;

				Rigidbody2D rb = enemy.GetComponent<Rigidbody2D>();
				if (rb == null)
				{
					// try children
					rb = enemy.GetComponentInChildren<Rigidbody2D>();
				}
				if (rb != null)
				{
					rb.AddForce(pushDown);
					// also directly reduce upward velocity for stronger effect
					rb.velocity = new Vector2(rb.velocity.x, Mathf.Min(rb.velocity.y, -5f));
				}
			}
		}
		
		// cleanup: check if any affected players left the range
		List<Player> playersToRemove = new List<Player>();
		foreach (Player affectedPlayer in affectedPlayers)
		{
			if (!currentlyInRange.Contains(affectedPlayer))
			{
				// player left range - mark for removal
				playersToRemove.Add(affectedPlayer);
			}
		}
		
		// remove players that left range
		foreach (Player playerToRemove in playersToRemove)
		{
			// Speed is restored before removal from affectedPlayers, pairing with the
			// once-per-entry multiply.
			RestoreSpeed(playerToRemove);
			RemoveGravityVisual(playerToRemove);
			affectedPlayers.Remove(playerToRemove);
		}
	}

	private void AddGravityVisual(Player target)
	{
		// Stops a second visual being stacked on the same enemy.
		if (activeVisuals.ContainsKey(target))
			return;

		GameObject visualObj = new GameObject("GravityLines");
		visualObj.transform.SetParent(target.transform);
		visualObj.transform.localPosition = Vector3.zero;

		GravityLinesVisual visual = visualObj.AddComponent<GravityLinesVisual>();
		activeVisuals[target] = visual;
	}

	private void RemoveGravityVisual(Player target)
	{
		if (!activeVisuals.ContainsKey(target))
			return;

		GravityLinesVisual visual = activeVisuals[target];
		if (visual != null && visual.gameObject != null)
		{
			Destroy(visual.gameObject);
		}
		activeVisuals.Remove(target);
	}

	private void RemoveAllVisuals()
	{
		foreach (var kvp in activeVisuals)
		{
			if (kvp.Value != null && kvp.Value.gameObject != null)
			{
				Destroy(kvp.Value.gameObject);
			}
		}
		activeVisuals.Clear();
	}
	
	private void RestoreSpeed(Player target)
	{
		if (target == null)
			return;
			
		if (originalSpeeds.ContainsKey(target))
	{
	target.data.stats.movementSpeed = originalSpeeds[target];
	originalSpeeds.Remove(target);
	}
	}

	private void RestoreAllSpeeds()
	{
		// RestoreSpeed does not modify affectedPlayers, so iterating it here is allowed. Clearing
		// afterwards lets the next entry slow again.
		foreach (Player affectedPlayer in affectedPlayers)
		{
			RestoreSpeed(affectedPlayer);
		}
		affectedPlayers.Clear();
	}

	private void OnDestroy()
	{
		RestoreAllSpeeds();
		RemoveAllVisuals();
		if (auraVisual != null)
		{
			CardArtManager.DestroySprites(auraVisual);
			Destroy(auraVisual);
		}
	}



		/// <summary>
		/// Radial gradient: alpha 1 at the centre, falling to 0 at the edge.
		/// </summary>
		private Sprite CreateCircleSprite()
		{
			int size = 64;
			Texture2D tex = new Texture2D(size, size);
			float center = size / 2f;
			float radius = size / 2f;

			for (int y = 0; y < size; y++)
			{
				for (int x = 0; x < size; x++)
				{
					float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
					if (dist <= radius)
					{
						float alpha = 1f - (dist / radius);
						tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
					}
					else
					{
						tex.SetPixel(x, y, Color.clear);
					}
				}
			}
			tex.Apply();

			// size pixels per unit makes the sprite one unit across, so the aura's scale is its
			// diameter.
			return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
		}

		private Sprite CreateRingSprite()
		{
			int size = 64;
			Texture2D tex = new Texture2D(size, size);
			float center = size / 2f;
			float outerRadius = size / 2f;
			// A 2 px edge ring on the same 64 px size as the circle, so it lines up with the aura
			// at scale 1.
			float innerRadius = outerRadius - 2f;

			for (int y = 0; y < size; y++)
			{
				for (int x = 0; x < size; x++)
				{
					float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
					if (dist <= outerRadius && dist >= innerRadius)
					{
						tex.SetPixel(x, y, Color.white);
					}
					else
					{
						tex.SetPixel(x, y, Color.clear);
					}
				}
			}
			tex.Apply();

			return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
		}
	}
}
