// Stand-in for UnityEngine.GUILayout (Unity engine): immediate-mode layout; nothing is drawn.
namespace UnityEngine
{
    public static class GUILayout
    {
        public static void Space(float pixels)
        {
        }
    }
}
