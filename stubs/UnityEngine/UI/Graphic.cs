// Stand-in for Unity's UI graphics (UnityEngine.UI Graphic, Text, Image) and TextMesh Pro text: nothing is drawn,
// each keeps the colour and content the game sets and reads back.
namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string content = "";

        public string text { get { return content; } set { content = value ?? ""; } }
    }

    public class Image : MaskableGraphic
    {
        float fill = 1f;

        // The shown part of a filled image (a bar), 0..1.
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
    }
}

namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        string content = "";

        public string text { get { return content; } set { content = value ?? ""; } }
    }

    // World-space text (name plates).
    public class TextMeshPro : TMP_Text { }
}
