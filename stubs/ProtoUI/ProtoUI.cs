// Stand-in for ChaosUnity.ProtoUI, the maker's debug menus (outside library; Unity is not run here): frames of labels
// and text buttons that ProtoUIManager keeps; nothing is drawn, and ProtoUIManager.Press(label) presses a shown button.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChaosUnity.ProtoUI
{
    // Anything a frame or box holds.
    public abstract class Widget { }

    public abstract class Container : Widget
    {
        readonly List<Widget> _components = new List<Widget>();

        public void AddComponent(Widget component) { _components.Add(component); }

        public void ClearComponents() { _components.Clear(); }

        internal IEnumerable<Widget> Components { get { return _components; } }
    }

    public class Frame : Container
    {
        public bool Visible { get; set; } = true;
    }

    public class VerticalBox : Container { }

    public class ScrollPanel : Container { }

    public class Label : Widget
    {
        public Label(string text) { Text = text; }

        public string Text { get; set; }
    }

    public class TextButton : Widget
    {
        readonly Action<TextButton> _handler;

        public TextButton(string text, Action<TextButton> handler) : this(text) { _handler = handler; }

        protected TextButton(string text) { Text = text; }

        public string Text { get; set; }

        internal virtual void Press() { _handler(this); }
    }

    // A button that hands its value to the handler.
    public class TextButton<T> : TextButton
    {
        readonly Action<T> _handler;

        public TextButton(string text, T value, Action<T> handler) : base(text)
        {
            Value = value;
            _handler = handler;
        }

        public T Value { get; private set; }

        internal override void Press() { _handler(Value); }
    }

    public static class ProtoUIManager
    {
        static readonly List<Frame> s_frames = new List<Frame>();

        public static int VirtualWidth { get; set; }
        public static int VirtualHeight { get; set; }

        public static void AddFrame(Frame frame) { s_frames.Add(frame); }

        // Presses the first button labelled so in a visible frame; false when none is shown.
        public static bool Press(string label)
        {
            TextButton button = s_frames.Where(f => f.Visible).SelectMany(Buttons).FirstOrDefault(b => b.Text == label);
            if (button == null)
                return false;
            button.Press();
            return true;
        }

        static IEnumerable<TextButton> Buttons(Container container)
        {
            foreach (Widget w in container.Components.ToList())
            {
                if (w is TextButton)
                    yield return (TextButton)w;
                else if (w is Container)
                    foreach (TextButton b in Buttons((Container)w))
                        yield return b;
            }
        }
    }
}
