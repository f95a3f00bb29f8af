/*
 * Gives a UILabel Unity's built-in Arial font as its true-type font.
 */
using UnityEngine;

namespace FSLoader
{
   public class FSLoader
    {
        private static Font font;
        public static void Load(UILabel label)
        {
            // The font loads on the first call and is reused from the static field afterwards.
            if (font == null)
            {
                font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
            }

            label.trueTypeFont = font;
        }

    }
}
