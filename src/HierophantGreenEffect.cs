/*
 * Turns the owner's shots into anchor points for Emerald Strings. OnShoot tags each projectile
 * with a HierophantBullet that points back here. When the bullet is destroyed it calls
 * RegisterHitPoint, which alternates between storing a first point with a glowing marker and, on
 * the next call, creating a string from that point to the new one. Up to three strings stay alive,
 * with the oldest replaced first, and OnDestroy unsubscribes and removes the marker and all
 * strings.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JojoCards
{
    public class HierophantGreenEffect : MonoBehaviour
    {
        private Player player;
        private Gun gun;
        private List<GameObject> activeStrings = new List<GameObject>();
        /// <summary>
        /// Holds the unpaired first point; null means the next registered point starts a new pair.
        /// </summary>
        private Vector3? firstPoint = null;
        private GameObject firstMarker;
        /// <summary>
        /// Cap on live strings, enforced in CreateString.
        /// </summary>
        private const int MAX_STRINGS = 3;

        private void Start()
        {
            player = GetComponent<Player>();
            gun = player.data.weaponHandler.gun;
            gun.ShootPojectileAction += OnShoot;
        }

        private void OnShoot(GameObject projectile)
        {
            HierophantBullet bullet = projectile.AddComponent<HierophantBullet>();
            bullet.effect = this;
        }

        public void RegisterHitPoint(Vector3 hitPoint)
        {
            // Odd-numbered calls store a point and even-numbered calls complete a string; e.g.
            // four bullet impacts produce two strings.
            if (!firstPoint.HasValue)
            {
                firstPoint = hitPoint;
                CreatePointMarker(hitPoint);
            }
            else
            {
                CreateString(firstPoint.Value, hitPoint);
                if (firstMarker != null)
                {
                    Destroy(firstMarker);
                    firstMarker = null;
                }
                // Clearing the point resets the pairing, so the next hit starts a new pair.
                firstPoint = null;
            }
        }

        private void CreatePointMarker(Vector3 position)
        {
            // Replaces any marker still present, so only one exists at a time.
            if (firstMarker != null) Destroy(firstMarker);
            
            firstMarker = new GameObject("StringPoint");
            firstMarker.transform.position = position;

            SpriteRenderer sr = firstMarker.AddComponent<SpriteRenderer>();
            sr.sprite = CreateCircleSprite();
            sr.color = new Color(0f, 1f, 0.3f, 0.7f);
            sr.sortingOrder = 100;
            // The marker is scaled to 0.3 and its glow child to 3 relative to it, i.e. 0.9 in
            // world scale.
            firstMarker.transform.localScale = Vector3.one * 0.3f;

            GameObject glow = new GameObject("Glow");
            glow.transform.SetParent(firstMarker.transform);
            glow.transform.localPosition = Vector3.zero;
            glow.transform.localScale = Vector3.one * 3f;
            SpriteRenderer glowSr = glow.AddComponent<SpriteRenderer>();
            glowSr.sprite = CreateCircleSprite();
            glowSr.color = new Color(0f, 1f, 0.3f, 0.15f);
            glowSr.sortingOrder = 99;

            firstMarker.AddComponent<PointMarkerPulse>();
        }

        private void CreateString(Vector3 pointA, Vector3 pointB)
        {
            // Drops entries whose GameObjects were destroyed elsewhere, so the cap counts only
            // live strings.
            activeStrings.RemoveAll(s => s == null);
            
            // Example: with three live strings, the oldest at index 0 is destroyed before the
            // fourth is added.
            if (activeStrings.Count >= MAX_STRINGS)
            {
                Destroy(activeStrings[0]);
                activeStrings.RemoveAt(0);
            }

            GameObject stringObj = new GameObject("EmeraldString");
            // The string object sits at the midpoint, and its endpoints are passed to
            // EmeraldString as fields.
            stringObj.transform.position = (pointA + pointB) / 2f;
            EmeraldString emeraldString = stringObj.AddComponent<EmeraldString>();
            emeraldString.pointA = pointA;
            emeraldString.pointB = pointB;
            emeraldString.owner = player;

            activeStrings.Add(stringObj);
        }

        private void OnDestroy()
        {
            if (gun != null) gun.ShootPojectileAction -= OnShoot;
            if (firstMarker != null) Destroy(firstMarker);
            // Removes everything this component created, so removing the card leaves no marker or
            // strings behind.
            foreach (GameObject s in activeStrings) if (s != null) Destroy(s);
            activeStrings.Clear();
        }

        private Sprite CreateCircleSprite()
        {
            // 16-pixel soft disc, 0.16 units wide at 100 pixels per unit, with alpha falling from
            // 1 at the centre to 0 at the edge.
            int size = 16;
            Texture2D texture = new Texture2D(size, size);
            float center = size / 2f;
            float radius = size / 2f;
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float distance = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                texture.SetPixel(x, y, distance <= radius ? new Color(1f, 1f, 1f, 1f - (distance / radius)) : Color.clear);
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
