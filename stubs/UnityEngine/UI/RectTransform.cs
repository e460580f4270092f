// Stand-in for Unity's RectTransform: a Transform that keeps its UI rectangle's size as a plain value (no layout pass).
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    }
}
