using UnityEngine;

namespace GrandLine.Host
{
    /// <summary>
    /// The start: stands in for the Unity player loading the Bootstrap scene. It builds the scene in
    /// code, then runs frames until Application.Quit. The game's own logic is all in src/.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            BootstrapScene.Build();
            Engine.RunUntilQuit();
            return 0;
        }
    }
}
