// Stand-in for Unity's Rect: a screen rectangle; the game only passes one to GUI calls, which draw nothing.
namespace UnityEngine
{
    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }
}
