// Stand-in for TextMeshPro's world-space text. Drawing is data only: nothing is rendered.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center
    }

    public class TextMeshPro : MonoBehaviour
    {
        public string text { get; set; }
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public Color color { get; set; } = Color.white;
        public int sortingOrder { get; set; }
    }
}
