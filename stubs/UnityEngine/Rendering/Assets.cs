// Stand-in for Unity's TextAsset, the IMGUI GUI class (nothing is drawn) and Standard Assets' SunShafts image
// effect (it keeps the sun it follows).
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset(byte[] bytes) { data = (byte[])bytes.Clone(); }

        public byte[] bytes => (byte[])data.Clone();
        public string text => Encoding.UTF8.GetString(data);
    }

    public static class GUI
    {
        // Would draw an editable text box; with nothing drawn or typed, the text comes back unchanged.
        public static string TextArea(Rect position, string text) => text;
    }
}

namespace UnityStandardAssets.ImageEffects
{
    public class SunShafts : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Transform sunTransform;
    }
}
