/*
 * Builds and animates the mark shown on a marked player. It has a pulsing magenta rectangle around
 * the player, two faint circular auras behind, a skull with a glow bobbing about 1.8 units above,
 * and twelve drifting smoke puffs. Start creates each piece as a child with its own renderer and
 * generates the circle and skull textures in code. Update drives all of them from one timer, using
 * sine waves at different rates so they pulse out of step. The sprites follow the target through
 * parenting, while the world-space outline is rebuilt from transform.position each frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JojoCards
{
    public class KillerQueenMarkVisual : MonoBehaviour
    {
        private SpriteRenderer auraSprite;
        private SpriteRenderer innerAuraSprite;
        private SpriteRenderer skullSprite;
        private SpriteRenderer skullGlowSprite;
        private LineRenderer outlineRenderer;
        private float timer;
        /// <summary>
        /// Particles are held by reference, so Update changes each one in place; OnDestroy uses the
        /// list to find the smoke objects.
        /// </summary>
        private List<SmokeParticle> smokeParticles = new List<SmokeParticle>();

        /// <summary>
        /// Motion state for one puff: angle and speed give a sideways sway, yOffset and ySpeed a
        /// vertical drift, and alpha a base opacity.
        /// </summary>
        private class SmokeParticle
        {
            public GameObject obj;
            public SpriteRenderer sprite;
            public float angle;
            public float radius;
            public float speed;
            public float yOffset;
            public float ySpeed;
            public float alpha;
        }

        private void Start()
        {
            GameObject outlineObj = new GameObject("Outline");
            outlineObj.transform.SetParent(transform);
            outlineObj.transform.localPosition = Vector3.zero;
            outlineRenderer = outlineObj.AddComponent<LineRenderer>();
            outlineRenderer.material = new Material(Shader.Find("Sprites/Default"));
            outlineRenderer.sortingOrder = 198;
            // Five points with loop enabled; the fifth repeats the first and closes the rectangle.
            outlineRenderer.positionCount = 5;
            outlineRenderer.startWidth = 0.08f;
            outlineRenderer.endWidth = 0.08f;
            // World-space points do not follow the parent, which is why Update sets all five every
            // frame.
            outlineRenderer.useWorldSpace = true;
            outlineRenderer.loop = true;
            outlineRenderer.startColor = new Color(1f, 0f, 0.5f, 0.6f);
            outlineRenderer.endColor = new Color(1f, 0f, 0.5f, 0.6f);

            GameObject auraObj = new GameObject("DarkAura");
            auraObj.transform.SetParent(transform);
            auraObj.transform.localPosition = Vector3.zero;
            auraObj.transform.localScale = Vector3.one * 2.5f;
            auraSprite = auraObj.AddComponent<SpriteRenderer>();
            auraSprite.sprite = CreateCircleSprite();
            auraSprite.color = new Color(0f, 0f, 0f, 0.06f);
            // The negative sorting orders draw both auras beneath the other parts; the outline at
            // 198 and the skull pieces at 199 and 200 sit on top.
            auraSprite.sortingOrder = -2;

            GameObject innerAuraObj = new GameObject("MagentaAura");
            innerAuraObj.transform.SetParent(transform);
            innerAuraObj.transform.localPosition = Vector3.zero;
            innerAuraObj.transform.localScale = Vector3.one * 1.8f;
            innerAuraSprite = innerAuraObj.AddComponent<SpriteRenderer>();
            innerAuraSprite.sprite = CreateCircleSprite();
            innerAuraSprite.color = new Color(0.8f, 0f, 0.4f, 0.04f);
            innerAuraSprite.sortingOrder = -1;

            GameObject skullGlowObj = new GameObject("SkullGlow");
            skullGlowObj.transform.SetParent(transform);
            // The skull and its glow share the 1.8 offset above the target's origin, and Update
            // bobs them together.
            skullGlowObj.transform.localPosition = new Vector3(0f, 1.8f, 0f);
            skullGlowObj.transform.localScale = Vector3.one * 0.8f;
            skullGlowSprite = skullGlowObj.AddComponent<SpriteRenderer>();
            skullGlowSprite.sprite = CreateCircleSprite();
            skullGlowSprite.color = new Color(1f, 0f, 0.5f, 0.15f);
            skullGlowSprite.sortingOrder = 199;

            GameObject skullObj = new GameObject("Skull");
            skullObj.transform.SetParent(transform);
            skullObj.transform.localPosition = new Vector3(0f, 1.8f, 0f);
            skullObj.transform.localScale = Vector3.one * 0.4f;
            skullSprite = skullObj.AddComponent<SpriteRenderer>();
            skullSprite.sprite = CreateSkullSprite();
            skullSprite.color = new Color(1f, 0f, 0.5f, 0.7f);
            skullSprite.sortingOrder = 200;

            for (int i = 0; i < 12; i++)
            {
                GameObject smoke = new GameObject($"Smoke{i}");
                smoke.transform.SetParent(transform);
                SpriteRenderer sr = smoke.AddComponent<SpriteRenderer>();
                sr.sprite = CreateCircleSprite();
                sr.sortingOrder = 50;

                // Each puff gets a random start: an angle over a full turn, a sway radius of
                // 0.5–1.2, an angular speed of 0.3–0.8 rad/s, a height of −0.8 to 1.2 and a
                // vertical speed of ±0.3 per second.
                float startAngle = Random.Range(0f, Mathf.PI * 2f);
                float startRadius = Random.Range(0.5f, 1.2f);
                float smokeSpeed = Random.Range(0.3f, 0.8f);
                float startYOffset = Random.Range(-0.8f, 1.2f);
                float startYSpeed = Random.Range(-0.3f, 0.3f);

                // Only the cosine is used, so a puff sways left and right across the player
                // instead of circling.
                smoke.transform.localPosition = new Vector3(
                    Mathf.Cos(startAngle) * startRadius,
                    startYOffset,
                    0
                );
                // This random scale is replaced in the first Update by the shared 0.2–0.4 pulse.
                smoke.transform.localScale = Vector3.one * Random.Range(0.2f, 0.5f);

                SmokeParticle particle = new SmokeParticle
                {
                    obj = smoke,
                    sprite = sr,
                    angle = startAngle,
                    radius = startRadius,
                    speed = smokeSpeed,
                    yOffset = startYOffset,
                    ySpeed = startYSpeed,
                    alpha = Random.Range(0.03f, 0.08f)
                };

                // Even puffs are pink and odd ones more violet; Update changes only alpha, so the
                // split holds.
                if (i % 2 == 0)
                {
                    sr.color = new Color(1f, 0f, 0.5f, particle.alpha);
                }
                else
                {
                    sr.color = new Color(0.8f, 0f, 0.6f, particle.alpha);
                }

                smokeParticles.Add(particle);
            }
        }

        private void Update()
        {
            timer += Time.deltaTime;

            Vector3 center = transform.position;
            float baseHalfW = 0.5f;
            float baseHalfH = 0.9f;
            // One stretch value grows or shrinks both half sizes by up to 0.05, so the box ranges
            // from about 0.9×1.7 to 1.1×1.9 units.
            float stretch = Mathf.Sin(timer * 3f) * 0.05f;
            float halfW = baseHalfW + stretch;
            float halfH = baseHalfH + stretch;

            outlineRenderer.SetPosition(0, center + new Vector3(-halfW, -halfH, 0));
            outlineRenderer.SetPosition(1, center + new Vector3(-halfW, halfH, 0));
            outlineRenderer.SetPosition(2, center + new Vector3(halfW, halfH, 0));
            outlineRenderer.SetPosition(3, center + new Vector3(halfW, -halfH, 0));
            outlineRenderer.SetPosition(4, center + new Vector3(-halfW, -halfH, 0));

            // Outline alpha ranges from 0.3 to 0.7.
            float pulse = 0.5f + Mathf.Sin(timer * 4f) * 0.2f;
            Color lineColor = new Color(1f, 0f, 0.5f, pulse);
            outlineRenderer.startColor = lineColor;
            outlineRenderer.endColor = lineColor;

            // The outer aura scales 2.2–2.8 with alpha 0.04–0.08; the inner aura below scales
            // 1.6–2.0 with alpha 0.025–0.055.
            float auraPulse = 2.5f + Mathf.Sin(timer * 2f) * 0.3f;
            auraSprite.transform.localScale = Vector3.one * auraPulse;

            float alphaPulse = 0.06f + Mathf.Sin(timer * 3f) * 0.02f;
            auraSprite.color = new Color(0f, 0f, 0f, alphaPulse);

            float innerPulse = 1.8f + Mathf.Sin(timer * 2.5f) * 0.2f;
            innerAuraSprite.transform.localScale = Vector3.one * innerPulse;

            float innerAlphaPulse = 0.04f + Mathf.Sin(timer * 4f) * 0.015f;
            innerAuraSprite.color = new Color(0.8f, 0f, 0.4f, innerAlphaPulse);

            // The skull and glow share a bob height of 1.7–1.9 but scale at different rates: the
            // skull 0.35–0.45 and the glow 0.6–1.0.
            float skullBob = 1.8f + Mathf.Sin(timer * 2f) * 0.1f;
            skullSprite.transform.localPosition = new Vector3(0f, skullBob, 0);
            skullGlowSprite.transform.localPosition = new Vector3(0f, skullBob, 0);

            float skullPulse = 0.4f + Mathf.Sin(timer * 4f) * 0.05f;
            skullSprite.transform.localScale = Vector3.one * skullPulse;

            float glowPulse = 0.8f + Mathf.Sin(timer * 3f) * 0.2f;
            skullGlowSprite.transform.localScale = Vector3.one * glowPulse;

            float glowAlpha = 0.15f + Mathf.Sin(timer * 5f) * 0.07f;
            skullGlowSprite.color = new Color(1f, 0f, 0.5f, glowAlpha);

            for (int i = 0; i < smokeParticles.Count; i++)
            {
                SmokeParticle particle = smokeParticles[i];

                particle.angle += particle.speed * Time.deltaTime;
                particle.yOffset += particle.ySpeed * Time.deltaTime;

                // Vertical wrap: above 1.5 a puff restarts at −0.8 and below −1.0 it restarts at
                // 1.2, so every puff keeps cycling inside that band.
                if (particle.yOffset > 1.5f) particle.yOffset = -0.8f;
                if (particle.yOffset < -1.0f) particle.yOffset = 1.2f;

                float x = Mathf.Cos(particle.angle) * particle.radius;
                float y = particle.yOffset;
                particle.obj.transform.localPosition = new Vector3(x, y, 0);

                // Alpha varies by ±50% of the puff's base, so a base of 0.06 gives 0.03–0.09;
                // adding angle to the phase keeps the puffs out of step.
                float alpha = particle.alpha + Mathf.Sin(timer * 3f + particle.angle) * (particle.alpha * 0.5f);
                // Reads the current color so the even/odd tint from Start is kept.
                Color sc = particle.sprite.color;
                sc.a = alpha;
                particle.sprite.color = sc;

                float scale = 0.3f + Mathf.Sin(timer * 2f + particle.angle) * 0.1f;
                particle.obj.transform.localScale = Vector3.one * scale;
            }
        }

        /// <summary>
        /// Destroys the outline's own Material instance and each smoke object still present, then
        /// empties the list.
        /// </summary>
        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
            if (outlineRenderer != null) Destroy(outlineRenderer.material);
            foreach (SmokeParticle particle in smokeParticles)
            {
                if (particle.obj != null)
                {
                    Destroy(particle.obj);
                }
            }
            smokeParticles.Clear();
        }

        /// <summary>
        /// A 32-pixel version of the radial-falloff circle, with alpha 1 at the center falling to 0
        /// at radius 16. At 100 pixels per unit it is 0.32 units wide before scaling, so the outer
        /// aura at scale 2.5 spans about 0.8 units.
        /// </summary>
        private Sprite CreateCircleSprite()
        {
            int size = 32;
            Texture2D texture = new Texture2D(size, size);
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
                        texture.SetPixel(x, y, new Color(1, 1, 1, alpha));
                    }
                    else
                    {
                        texture.SetPixel(x, y, Color.clear);
                    }
                }
            }

            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// Paints a 32×32 skull. After the texture is cleared, each pixel runs through the checks
        /// below in order, so a later check overrides an earlier one for that pixel.
        /// </summary>
        private Sprite CreateSkullSprite()
        {
            int size = 32;
            Texture2D texture = new Texture2D(size, size);

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    texture.SetPixel(x, y, Color.clear);
                }
            }

            float cx = 16f;
            float cy = 16f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Cranium: a disk of radius 10 centered at (16,18), cut flat so it starts at
                    // row 9.
                    if (Vector2.Distance(new Vector2(x, y), new Vector2(cx, cy + 2)) < 10f && y > 8)
                    {
                        texture.SetPixel(x, y, Color.white);
                    }

                    // Eye sockets: holes of radius 3 at (12,20) and (20,20), cleared from the
                    // cranium.
                    if (Vector2.Distance(new Vector2(x, y), new Vector2(cx - 4, cy + 4)) < 3f)
                    {
                        texture.SetPixel(x, y, Color.clear);
                    }

                    if (Vector2.Distance(new Vector2(x, y), new Vector2(cx + 4, cy + 4)) < 3f)
                    {
                        texture.SetPixel(x, y, Color.clear);
                    }

                    // In rows 9–12 across x 12–20, every pixel where x+y is a multiple of 3 is
                    // cleared, leaving diagonal gaps. Row 8 is repainted white by the jaw check
                    // that follows.
                    if (y >= 8 && y <= 12 && x >= 12 && x <= 20)
                    {
                        if ((x + y) % 3 == 0)
                        {
                            texture.SetPixel(x, y, Color.clear);
                        }
                    }

                    // Jaw: a solid block spanning x 13–19 and y 4–8, below the cranium.
                    if (y >= 4 && y <= 8 && x >= 13 && x <= 19)
                    {
                        texture.SetPixel(x, y, Color.white);
                    }
                }
            }

            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
