// Stand-in for the Unity engine: scenes by name and build index; a load takes
// effect at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get { return Player.SceneName(buildIndex); } }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { buildIndex = Player.activeScene }; }
        public static void LoadScene(int buildIndex) { Player.RequestScene(buildIndex); }
        public static void LoadScene(string name) { Player.RequestScene(Player.IndexOf(name)); }
    }
}
