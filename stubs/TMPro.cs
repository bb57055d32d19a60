// Stand-in for TextMeshPro (TMPro): a text whose characters are 0.5 x fontSize wide and whose
// wrapped lines are 1.25 x fontSize tall, rich-text tags left out. Not TextMeshPro.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 16f;

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float charWidth = 0.5f * fontSize;
            string[] lines = Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n');
            int wrapped = lines.Sum(l => width > 0f ? Math.Max(1, (int)Math.Ceiling(l.Length * charWidth / width)) : 1);
            float widest = lines.Max(l => l.Length) * charWidth;
            return new Vector2(width > 0f ? Math.Min(widest, width) : widest, wrapped * 1.25f * fontSize);
        }
    }
}
