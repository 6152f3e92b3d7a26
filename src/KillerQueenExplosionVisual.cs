/*
 * Plays a one-shot burst at its host object's position. Start builds five child rings, each with
 * its own 64-pixel ring texture and a rising sorting order. Update grows the rings from zero to
 * seven times size with a 0.04-second stagger and fades them out. The whole object is destroyed
 * 0.6 seconds in.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace JojoCards
{
    public class KillerQueenExplosionVisual : MonoBehaviour
    {
        private float duration = 0.5f;
        private float timer;
        private List<SpriteRenderer> rings = new List<SpriteRenderer>();
        
        private void Start()
        {
            // Create 5 tiered rings for detailed explosion effect - Pink/Red
            for (int i = 0; i < 5; i++)
            {
                GameObject ringObj = new GameObject("KQRing" + i);
                ringObj.transform.SetParent(transform);
                ringObj.transform.localPosition = Vector3.zero;
                
                SpriteRenderer sr = ringObj.AddComponent<SpriteRenderer>();
                sr.sprite = CreateRingSprite();
                // Sorting orders 100 to 104 draw each later, wider-toned ring over the ones before
                // it.
                sr.sortingOrder = 100 + i;
                
                // Pink and red tiered colors (innermost to outermost)
                if (i == 0)
                    sr.color = new Color(1f, 1f, 1f, 1f); // White core
                else if (i == 1)
                    sr.color = new Color(1f, 0f, 0.5f, 0.9f); // Hot pink
                else if (i == 2)
                    sr.color = new Color(1f, 0.2f, 0.6f, 0.7f); // Pink
                else if (i == 3)
                    sr.color = new Color(0.8f, 0f, 0.4f, 0.5f); // Dark pink
                else
                    sr.color = new Color(0.5f, 0f, 0.3f, 0.3f); // Crimson outer
                
                // Zero scale keeps each ring invisible until the first Update gives it a size.
                ringObj.transform.localScale = Vector3.zero;
                rings.Add(sr);
            }
        }
        
        private void Update()
        {
            timer += Time.deltaTime;
            
            // Animate rings expanding outward with staggered timing
            for (int i = 0; i < rings.Count; i++)
            {
                float delay = i * 0.04f;
                // The delay is taken off both the elapsed time and the window, so every ring still
                // reaches t = 1 at 0.5 s. Ring 4 waits 0.16 s and then grows over 0.34 s. Example
                // for ring 2 at timer 0.25: (0.25 - 0.08) / 0.42 ≈ 0.40, giving scale ≈ 2.8 and
                // alpha ≈ 0.60.
                float t = Mathf.Clamp01((timer - delay) / (duration - delay));
                
                float scale = Mathf.Lerp(0f, 7f, t);
                rings[i].transform.localScale = Vector3.one * scale;
                
                // Fade out
                Color c = rings[i].color;
                // Alpha is driven from 1 down to 0 every frame, replacing the alpha set in Start,
                // while the RGB tint stays.
                c.a = Mathf.Lerp(1f, 0f, t);
                rings[i].color = c;
            }
            
            // The extra 0.1 s keeps the fully faded rings alive briefly after every ring has
            // reached t = 1.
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
            float centerX = size / 2f;
            float centerY = size / 2f;
            // At 100 pixels per unit the 64-pixel texture spans 0.64 units, so the final scale of
            // 7 is about 4.5 units across. The band is the 4 pixels between radius 28 and 32.
            float outerRadius = size / 2f;
            float innerRadius = outerRadius - 4f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(centerX, centerY));
                    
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
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100);
        }
    }
}
