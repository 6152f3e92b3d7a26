using System.IO;
using UnityEngine;

namespace JojoCards
{
    /// <summary>
    /// Art shipped with the plugin as PNG files beside its DLL. Each piece is loaded once, on first
    /// use; a missing file gives null, which every caller meets with its own fallback.
    /// </summary>
    public static class CardArtManager
    {
        private static Sprite treeSprite;
        private static Sprite funFunFunSprite;
        private static Sprite funFunFunMark;
        private static Sprite novemberRainSprite;
        private static GameObject hamonArt;
        private static GameObject stoneMaskArt;

        // The tree grows upward from its base, so its pivot is at the bottom centre.
        public static Sprite TreeSprite => treeSprite != null ? treeSprite : treeSprite = LoadSprite("GoldTree.png", new Vector2(0.5f, 0f));
        public static Sprite FunFunFunSprite => funFunFunSprite != null ? funFunFunSprite : funFunFunSprite = LoadSprite("FunFunFun.png", new Vector2(0.5f, 0.5f));
        public static Sprite FunFunFunMark => funFunFunMark != null ? funFunFunMark : funFunFunMark = LoadSprite("FunFunFunMark.png", new Vector2(0.5f, 0.5f));
        public static Sprite NovemberRainSprite => novemberRainSprite != null ? novemberRainSprite : novemberRainSprite = LoadSprite("NovemberRain.png", new Vector2(0.5f, 0.5f));
        public static GameObject HamonArt => hamonArt != null ? hamonArt : hamonArt = LoadCardArt("Hamon.png");
        public static GameObject StoneMaskArt => stoneMaskArt != null ? stoneMaskArt : stoneMaskArt = LoadCardArt("StoneMask.png");

        /// <summary>
        /// Destroys the sprites drawn on a visual and its children, and their textures, which the
        /// engine keeps until they are destroyed; the shared art above is left alone.
        /// </summary>
        public static void DestroySprites(GameObject visual)
        {
            foreach (SpriteRenderer sr in visual.GetComponentsInChildren<SpriteRenderer>(true))
            {
                Sprite sprite = sr.sprite;
                if (sprite == null || sprite == treeSprite || sprite == funFunFunSprite || sprite == funFunFunMark || sprite == novemberRainSprite) continue;
                Object.Destroy(sprite.texture);
                Object.Destroy(sprite);
            }
        }

        private static Sprite LoadSprite(string fileName, Vector2 pivot)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(CardArtManager).Assembly.Location), fileName);
            if (!File.Exists(path)) return null;

            Texture2D tex = new Texture2D(2, 2);
            if (!tex.LoadImage(File.ReadAllBytes(path))) return null;
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot, 100f);
        }

        /// <summary>
        /// Card art is a template that the game shows on the card, so it is kept out of the running
        /// scene.
        /// </summary>
        private static GameObject LoadCardArt(string fileName)
        {
            Sprite sprite = LoadSprite(fileName, new Vector2(0.5f, 0.5f));
            if (sprite == null) return null;

            GameObject art = new GameObject(Path.GetFileNameWithoutExtension(fileName) + "Art");
            art.AddComponent<SpriteRenderer>().sprite = sprite;
            art.SetActive(false);
            return art;
        }
    }
}
