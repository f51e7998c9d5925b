// Stand-in for Unity 4's shortcut properties on Component and GameObject (Unity is not run here): each finds that
// component on the object, as GetComponent does.
namespace UnityEngine
{
    public partial class Component
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
    }

    public sealed partial class GameObject
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }

    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }
}
