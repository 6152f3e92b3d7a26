/*
 * Drives a thrown clacker that flies out along `direction`, strikes other living players within
 * 1.2 units, then flies back and homes on its owner. On the outward leg, the first enemy struck
 * turns it back at once; if none is struck, it turns back after 1 second. On the way back it can
 * strike again and is destroyed within 1 unit of the owner or 5 seconds after spawning. Targets
 * that have StoneMaskEffect but not UltimateLifeFormEffect take extra damage and force and get a
 * ring burst instead of sparks. The spinning look is built in Start and animated in Update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JojoCards
{
	public class ClackerProjectile : MonoBehaviour
	{
		/// <summary>
		/// Never struck, and the target of the return leg. When null, the return heads along
		/// -direction and only the 5 s lifetime removes the projectile.
		/// </summary>
		public Player owner;
		/// <summary>
		/// Not normalized here, so travel speed scales with its length. It is also the knockback
		/// direction for outgoing hits.
		/// </summary>
		public Vector2 direction;
		public float damage = 40f;
		public float vampireBonusDamage = 60f;

		private float speed = 25f;
		/// <summary>
		/// With a unit direction, the outward leg covers about 25 units (25 u/s for 1 s).
		/// </summary>
		private float flyTime = 1f;
		/// <summary>
		/// Counts from spawn and is never reset, so both legs share the 5 s lifetime.
		/// </summary>
		private float timer;

		private bool returning;
		private bool hasHitOutgoing;
		private bool hasHitReturn;

		private float lifetime = 5f;

		/// <summary>
		/// In degrees; Update adds 600 per second.
		/// </summary>
		private float spinAngle = 0f;
		private Vector2 returnDirection;

		private SpriteRenderer ball1;
		private SpriteRenderer ball2;
		private SpriteRenderer ball3;
		private LineRenderer string1;
		private LineRenderer string2;

		private void Start()
		{
			// create three balls
			GameObject ball1Obj = new GameObject("Ball1");
			// Parented, so the balls and their local orbit follow the projectile.
			ball1Obj.transform.SetParent(transform);
			ball1 = ball1Obj.AddComponent<SpriteRenderer>();
			ball1.sprite = CreateCircleSprite();
			ball1.color = new Color(0.7f, 0.7f, 0.7f, 1f);
			// Outer balls (201) draw over the middle ball (200), which draws over the strings
			// (199).
			ball1.sortingOrder = 201;
			ball1Obj.transform.localScale = Vector3.one * 0.6f;

			GameObject ball2Obj = new GameObject("Ball2");
			ball2Obj.transform.SetParent(transform);
			ball2 = ball2Obj.AddComponent<SpriteRenderer>();
			ball2.sprite = CreateCircleSprite();
			ball2.color = new Color(0.7f, 0.7f, 0.7f, 1f);
			ball2.sortingOrder = 201;
			ball2Obj.transform.localScale = Vector3.one * 0.6f;

			// third ball in the middle
			GameObject ball3Obj = new GameObject("Ball3");
			ball3Obj.transform.SetParent(transform);
			ball3 = ball3Obj.AddComponent<SpriteRenderer>();
			ball3.sprite = CreateCircleSprite();
			ball3.color = new Color(0.9f, 0.2f, 0.1f, 0.9f);
			ball3.sortingOrder = 200;
			ball3Obj.transform.localScale = Vector3.one * 0.35f;

			// create strings connecting outer balls to middle ball
			GameObject string1Obj = new GameObject("String1");
			string1Obj.transform.SetParent(transform);
			string1 = string1Obj.AddComponent<LineRenderer>();
			// Each string gets its own material instance, which OnDestroy destroys.
			string1.material = new Material(Shader.Find("Sprites/Default"));
			string1.startWidth = 0.05f;
			string1.endWidth = 0.05f;
			string1.positionCount = 2;
			// World space is needed because Update writes the balls' world positions into the
			// strings.
			string1.useWorldSpace = true;
			string1.startColor = new Color(0.9f, 0.8f, 0.3f, 0.8f);
			string1.endColor = new Color(0.9f, 0.8f, 0.3f, 0.8f);
			string1.sortingOrder = 199;

			GameObject string2Obj = new GameObject("String2");
			string2Obj.transform.SetParent(transform);
			string2 = string2Obj.AddComponent<LineRenderer>();
			string2.material = new Material(Shader.Find("Sprites/Default"));
			string2.startWidth = 0.05f;
			string2.endWidth = 0.05f;
			string2.positionCount = 2;
			string2.useWorldSpace = true;
			string2.startColor = new Color(0.9f, 0.8f, 0.3f, 0.8f);
			string2.endColor = new Color(0.9f, 0.8f, 0.3f, 0.8f);
			string2.sortingOrder = 199;
		}

		private void Update()
		{
			timer += Time.deltaTime;

			// spin
			spinAngle += 600f * Time.deltaTime;
			// convert angle to radians for trig calculations
			float angleRad = spinAngle * Mathf.Deg2Rad;
			// Adding PI puts the second ball opposite the first, so the two outer balls stay 1
			// unit apart (radius 0.5).
			float angleRad2 = angleRad + Mathf.PI;
			float radius = 0.5f;

			// update ball positions
			ball1.transform.localPosition = new Vector3(
				Mathf.Cos(angleRad) * radius,
				Mathf.Sin(angleRad) * radius,
				0
			);
			ball2.transform.localPosition = new Vector3(
				Mathf.Cos(angleRad2) * radius,
				Mathf.Sin(angleRad2) * radius,
				0
			);

			// center ball stays at the projectile's center
			ball3.transform.localPosition = Vector3.zero;

			// update strings
			string1.SetPosition(0, ball1.transform.position);
			// Set after this frame's ball positions so the strings match them.
			string1.SetPosition(1, ball3.transform.position);
			string2.SetPosition(0, ball2.transform.position);
			string2.SetPosition(1, ball3.transform.position);

			if (returning)
			{
				// track player
				if (owner != null)
				{
					// Re-aimed every frame, so the return homes on a moving owner.
					returnDirection = (owner.transform.position - transform.position).normalized;
					// The early return stops the destroyed object from moving or hitting this
					// frame.
					if (Vector2.Distance(transform.position, owner.transform.position) < 1f)
					{
						Destroy(gameObject);
						return;
					}
				}

				// move back toward player
				transform.position += (Vector3)(returnDirection * speed * Time.deltaTime);

				// check collision with enemies on return (once per return)
				if (!hasHitReturn)
				{
					// The loop does not stop after a hit, so every enemy in range on the first
					// such frame is struck before hasHitReturn blocks later frames.
					foreach (Player p in PlayerManager.instance.players)
					{
						if (p == owner || p.data.dead) continue;
						if (Vector2.Distance(transform.position, p.transform.position) < 1.2f)
						{
							hasHitReturn = true;
							// Vampire check shared by both legs: the Stone Mask counts only
							// without Ultimate Life Form.
							bool isVampire = p.GetComponent<StoneMaskEffect>() != null && p.GetComponent<UltimateLifeFormEffect>() == null;
							// Example: with the defaults, a vampire takes 40 + 60 = 100 and anyone
							// else takes 40.
							float strikeDamageReturn = isVampire ? (damage + vampireBonusDamage) : damage;
							// Damage is passed as an upward vector whose length is the amount.
							p.data.healthHandler.CallTakeDamage(strikeDamageReturn * Vector2.up, transform.position, null, null, true);

							float strikeForceReturn = isVampire ? 5000f : 3000f;
							// On return, the target is pushed away from the projectile rather than
							// along its path.
							Vector2 knockbackDirection = (p.transform.position - transform.position).normalized;
							p.data.healthHandler.CallTakeForce(knockbackDirection * strikeForceReturn, ForceMode2D.Impulse, false, true);

							if (isVampire)
							{
								SpawnHamonBurstVisual(p.transform.position);
							}
							else
							{
								SpawnHitVisual(p.transform.position);
							}
						}
					}
				}
			}
			else
			{
				// move outward
				transform.position += (Vector3)(direction * speed * Time.deltaTime);

				// check collision with enemies on outgoing (instant return)
				if (!hasHitOutgoing)
				{
					foreach (Player p in PlayerManager.instance.players)
					{
						if (p == owner || p.data.dead) continue;
						if (Vector2.Distance(transform.position, p.transform.position) < 1.2f)
						{
							// Redundant with StartReturn below but keeps the flag consistent; only
							// one outgoing hit is possible.
							hasHitOutgoing = true;
							bool isVampire = p.GetComponent<StoneMaskEffect>() != null && p.GetComponent<UltimateLifeFormEffect>() == null;
							float strikeDamageOutgoing = isVampire ? (damage + vampireBonusDamage) : damage;
							p.data.healthHandler.CallTakeDamage(strikeDamageOutgoing * Vector2.up, transform.position, null, null, true);

							float strikeForceOutgoing = isVampire ? 5000f : 3000f;
							// Outgoing knockback follows the throw direction, 3000 or 5000 times
							// its length.
							p.data.healthHandler.CallTakeForce(direction * strikeForceOutgoing, ForceMode2D.Impulse, false, true);

							if (isVampire)
							{
								SpawnHamonBurstVisual(p.transform.position);
							}
							else
							{
								SpawnHitVisual(p.transform.position);
							}
							// Returning here skips the fly-time and lifetime checks for this
							// frame.
							StartReturn();
							return;
						}
					}
				}

				// check if fly time expired - auto-return
				if (timer >= flyTime)
				{
					// The outward leg always ends here by 1 s, so the lifetime check below only
					// matters on the return leg.
					StartReturn();
					return;
				}
			}

			// safety lifetime check
			if (timer >= lifetime)
			{
				// Reached only on frames that did not return early, e.g. a return leg whose owner
				// is null or never reached.
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// Computes the return aim immediately, so the first return frame moves correctly even with
		/// no owner.
		/// </summary>
		private void StartReturn()
		{
			returning = true;
			if (owner != null)
			{
				returnDirection = (owner.transform.position - transform.position).normalized;
			}
			else
			{
				returnDirection = -direction;
			}
		}

		private void OnDestroy()
		{
			CardArtManager.DestroySprites(gameObject);
			// Frees the per-string materials created in Start.
			Destroy(string1.material);
			Destroy(string2.material);
		}

		private void SpawnHitVisual(Vector3 position)
		{
			// Spawned unparented, so the effect outlives the projectile.
			GameObject hit = new GameObject("ClackerHit");
			hit.transform.position = position;
			hit.AddComponent<ClackerHitVisual>();
		}

		private void SpawnHamonBurstVisual(Vector3 position)
		{
			GameObject burst = new GameObject("HamonBurst");
			burst.transform.position = position;
			burst.AddComponent<ClackerHamonBurstVisual>();
		}

		/// <summary>
		/// Builds a 32×32 hard-edged white disc, tinted through SpriteRenderer.color. At 100 pixels
		/// per unit it is 0.32 units across before scaling. Each call makes a new texture.
		/// </summary>
		private Sprite CreateCircleSprite()
		{
			int size = 32;
			Texture2D tex = new Texture2D(size, size);
			float center = size / 2f;
			float radius = size / 2f;

			for (int y = 0; y < size; y++)
			{
				for (int x = 0; x < size; x++)
				{
					float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
					tex.SetPixel(x, y, dist <= radius ? Color.white : Color.clear);
				}
			}
			tex.Apply();

			return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
		}
	}

	/// <summary>
	/// Six spark dots spread from the hit point while fading and shrinking over 0.3 s, then destroy
	/// their object.
	/// </summary>
	public class ClackerHitVisual : MonoBehaviour
	{
		private float timer;
		private float duration = 0.3f;
		private List<SpriteRenderer> sparks = new List<SpriteRenderer>();

		private void Start()
		{
			// create spark effect
			for (int i = 0; i < 6; i++)
			{
				GameObject sparkObj = new GameObject("Spark" + i);
				sparkObj.transform.SetParent(transform);
				sparkObj.transform.localPosition = Vector3.zero;
				sparkObj.transform.localScale = Vector3.one * 0.2f;

				SpriteRenderer sparkSr = sparkObj.AddComponent<SpriteRenderer>();
				sparkSr.sprite = CreateCircleSprite();
				sparkSr.sortingOrder = 150;
				sparkSr.color = new Color(1f, 0.8f, 0.2f, 1f);

				sparks.Add(sparkSr);
			}
		}

		private void Update()
		{
			timer += Time.deltaTime;

			// animate sparks outward
			float t = timer / duration;
			for (int i = 0; i < sparks.Count; i++)
			{
				// Spreads the sparks evenly: 6 sparks give 60° apart.
				float angle = i * Mathf.PI * 2 / sparks.Count;
				// Distance grows linearly to 2 units at t = 1 (timer 0.3 s).
				float dist = t * 2f;
				sparks[i].transform.localPosition = new Vector3(
					Mathf.Cos(angle) * dist,
					Mathf.Sin(angle) * dist,
					0
				);
				// Alpha falls from 1 to 0 over the duration.
				sparks[i].color = new Color(1f, 0.8f, 0.2f, 1f - t);
				sparks[i].transform.localScale = Vector3.one * (0.2f * (1f - t));
			}

			if (timer >= duration)
			{
				Destroy(gameObject);
			}
		}

		private void OnDestroy()
		{
			CardArtManager.DestroySprites(gameObject);
		}

		private Sprite CreateCircleSprite()
		{
			int size = 16;
			Texture2D tex = new Texture2D(size, size);
			float center = size / 2f;
			float radius = size / 2f;

			for (int y = 0; y < size; y++)
			{
				for (int x = 0; x < size; x++)
				{
					float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
					tex.SetPixel(x, y, dist <= radius ? Color.white : Color.clear);
				}
			}
			tex.Apply();

			return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
		}
	}

	/// <summary>
	/// Three expanding rings that fade out over 0.5 s, each starting 0.06 s after the previous.
	/// </summary>
	public class ClackerHamonBurstVisual : MonoBehaviour
	{
		private float timer;
		private float duration = 0.5f;
		private List<SpriteRenderer> rings = new List<SpriteRenderer>();

		private void Start()
		{
			for (int i = 0; i < 3; i++)
			{
				GameObject ringObj = new GameObject("HamonRing" + i);
				ringObj.transform.SetParent(transform);
				ringObj.transform.localPosition = Vector3.zero;

				SpriteRenderer ringSr = ringObj.AddComponent<SpriteRenderer>();
				ringSr.sprite = CreateRingSprite();
				// Each later ring draws on top: 150, 151, 152.
				ringSr.sortingOrder = 150 + i;

				// bright yellow Hamon colors
				if (i == 0)
					ringSr.color = new Color(1f, 1f, 0.5f, 1f);
				else if (i == 1)
					ringSr.color = new Color(1f, 0.85f, 0f, 0.8f);
				else
					ringSr.color = new Color(1f, 0.7f, 0f, 0.6f);

				// Zero scale hides the rings until Update grows them.
				ringObj.transform.localScale = Vector3.zero;
				rings.Add(ringSr);
			}
		}

		private void Update()
		{
			timer += Time.deltaTime;

			for (int i = 0; i < rings.Count; i++)
			{
				// Delays are 0, 0.06 and 0.12 s.
				float ringDelay = i * 0.06f;
				// Example: ring 2 at timer 0.31 gives (0.31 − 0.12) / (0.5 − 0.12) = 0.5, so scale
				// 2.5 and alpha 0.5.
				float progress = Mathf.Clamp01((timer - ringDelay) / (duration - ringDelay));
				float scale = Mathf.Lerp(0f, 5f, progress);
				rings[i].transform.localScale = Vector3.one * scale;

				Color c = rings[i].color;
				// Overwrites the alphas set in Start, so every ring fades from 1 regardless of its
				// starting tint.
				c.a = Mathf.Lerp(1f, 0f, progress);
				rings[i].color = c;
			}

			// Waits 0.1 s after all rings reach full progress before destroying the object.
			if (timer >= duration + 0.1f)
			{
				Destroy(gameObject);
			}
		}

		private void OnDestroy()
		{
			CardArtManager.DestroySprites(gameObject);
		}

		private Sprite CreateRingSprite()
		{
			int size = 64;
			Texture2D tex = new Texture2D(size, size);
			float center = size / 2f;
			float outerRadius = size / 2f;
			// Ring is 4 pixels thick. At 100 pixels per unit the 64 px sprite is 0.64 units, so
			// scale 5 is 3.2 units across.
			float innerRadius = outerRadius - 4f;

			for (int y = 0; y < size; y++)
			{
				for (int x = 0; x < size; x++)
				{
					float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
					if (dist <= outerRadius && dist >= innerRadius)
						tex.SetPixel(x, y, Color.white);
					else
						tex.SetPixel(x, y, Color.clear);
				}
			}
			tex.Apply();

			return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
		}
	}
}
