// Stand-in for UnityEngine.EventSystems: a current EventSystem that never has a pointer over UI, and UIBehaviour.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; } = new EventSystem();

        public GameObject currentSelectedGameObject { get { return null; } }

        public bool IsPointerOverGameObject(int pointerId) { return false; }
    }
}
