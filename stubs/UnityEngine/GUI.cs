// Stand-in of Unity's immediate-mode GUI, not the GUI: nothing is drawn; `show` lists what the last
// frame's OnGUI drew, and a host `click LABEL` presses the button of that label in the next OnGUI.
namespace UnityEngine
{
    public static class GUI
    {
        public static bool Button(Rect position, string text)
        {
            Engine.guiDrawn.Add("button \"" + text + "\"");
            return Engine.guiClick == text;
        }

        public static void Box(Rect position, string text) { Engine.guiDrawn.Add("box \"" + text + "\""); }

        public static void Label(Rect position, string text) { Engine.guiDrawn.Add("label \"" + text + "\""); }
    }
}
