// Stand-in for Unity's UI, EventSystems and SceneManagement modules and TextMesh Pro: nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite;
    }

    public class Button : Behaviour
    {
        public SpriteState spriteState;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current = new();

        public void SetSelectedGameObject(GameObject selected) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        public static Action<int> builder;
        static Scene active;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(int sceneBuildIndex)
        {
            // Loading is done at once here, while Unity's LoadScene finishes it in the next frame.
            GameObject.all.Where(g => g.transform.parent == null && !g.kept).ToList().ForEach(g => g.Kill());
            active = new Scene { buildIndex = sceneBuildIndex };
            builder(sceneBuildIndex);
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }
}
