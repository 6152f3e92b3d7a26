using System;
using UnityEngine;

namespace JojoCards
{
    /// <summary>
    /// Despawns itself after ten seconds, whether or not anything else removes it.
    /// </summary>
    public class PointMarkerPulse : MonoBehaviour
    {
        private float timer;

        private void Update()
        {
            timer += Time.deltaTime;

            // Gentle pulse to stay visible without being distracting
            float pulse = 0.3f + Mathf.Sin(timer * 4f) * 0.05f;
            transform.localScale = Vector3.one * pulse;

            // Safety: destroy after 10 seconds if something goes wrong
            if (timer > 10f)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            CardArtManager.DestroySprites(gameObject);
        }
    }
}
