// Plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the engine-namespace types the UI
// uses (the keys) and ScreenCapture, which writes the visible UI tree as text.
using System.IO;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271,
    }

    /// <summary>
    /// Nothing is drawn, so a "screenshot" is the visible UI tree of every active UIDocument (by
    /// sortingOrder) written as indented text: one element a line, type #name .classes "text".
    /// </summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(filename, UIDocument.DescribeScreen());
        }
    }
}
