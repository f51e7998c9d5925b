// Stand-in for Anbsoft EZ GUI's SpriteText (outside library; Unity is not run here): the text renderer, which logs what it shows.
using System;
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    [SerializeField] string m_text = "";
    public Color color = Color.white;
    public float characterSize = 1f;
    public float maxWidth;

    // Each change of the shown text writes one line: "text <object path>: <text>".
    public string Text
    {
        get { return m_text; }
        set
        {
            value = value ?? "";
            if (value == m_text) return;
            m_text = value;
            Console.WriteLine("text " + PathOf(transform) + ": " + value.Replace("\r", "").Replace("\n", "\\n"));
        }
    }

    public string text { get { return Text; } set { Text = value; } }
    public Color Color { get { return color; } set { SetColor(value); } }

    public void SetColor(Color c) { color = c; }
    public void SetCharacterSize(float size) { characterSize = size; }

    static string PathOf(Transform t) { return t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name; }
}
