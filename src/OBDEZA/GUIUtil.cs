using System.Collections.Generic;
using UnityEngine;

namespace OBDEZA
{
    public static class GUIUtil
    {
        static readonly Stack<Color> sm_colors = new Stack<Color>();

        public static void PushGUIColor(Color c)
        {
            sm_colors.Push(GUI.color);
            GUI.color = c;
        }

        public static void PopGUIColor()
        {
            GUI.color = sm_colors.Pop();
        }
    }
}
