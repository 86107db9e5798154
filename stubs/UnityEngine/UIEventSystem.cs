// Stand-in for Unity's UnityEngine.EventSystems (EventSystem, PointerEventData, pointer handler interfaces) (not Unity's code).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// EventSystem turns mouse changes into pointer events. A button press sends pointer-down to
    /// the first hit object and remembers that object for the button. A release sends pointer-up to
    /// it, plus a click if the pointer is still over it. Any other mouse change sends drag to each
    /// held object.
    /// </summary>
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public int pointerId { get; set; }
        public InputButton button { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem()
        {
            Engine.Resetting += () => current = null;
            InputDevices.ControlChanged += c => { if (current != null && current.isActiveAndEnabled) current.Dispatch(c); };
        }

        public static EventSystem current { get; set; }
        GameObject[] m_Pressed;

        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var seen = new HashSet<GameObject>();
            var p = eventData.position;
            foreach (var c in FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
            {
                // Hits are rectangles centred on the RectTransform position and sized by
                // sizeDelta, kept in search order without sorting, and events go only to the hit
                // object itself, while Unity sorts raycast results and passes events up to parent
                // handlers.
                if (!(c is IEventSystemHandler || c is Graphic) || !c.isActiveAndEnabled || seen.Contains(c.gameObject)) continue;
                var rt = c.GetComponent<RectTransform>();
                if (rt == null) continue;
                Vector3 at = rt.position;
                Vector2 size = rt.sizeDelta;
                if (Mathf.Abs(p.x - at.x) * 2f > size.x || Mathf.Abs(p.y - at.y) * 2f > size.y || size.x <= 0f || size.y <= 0f) continue;
                seen.Add(c.gameObject);
                raycastResults.Add(new RaycastResult { gameObject = c.gameObject });
            }
        }

        void Dispatch(InputControl c)
        {
            var mouse = Mouse.current;
            if (c.device != mouse) return;
            m_Pressed ??= new GameObject[3];
            var e = new PointerEventData(this) { position = mouse.position.ReadValue() };
            if (c is ButtonControl b)
            {
                int i = b == mouse.leftButton ? 0 : b == mouse.rightButton ? 1 : 2;
                e.button = (PointerEventData.InputButton)i;
                e.pointerId = -1 - i;
                if (b.isPressed)
                {
                    m_Pressed[i] = Hit(e);
                    Send<IPointerDownHandler>(m_Pressed[i], h => h.OnPointerDown(e));
                    return;
                }
                var go = m_Pressed[i];
                m_Pressed[i] = null;
                Send<IPointerUpHandler>(go, h => h.OnPointerUp(e));
                if (go != null && Hit(e) == go) Send<IPointerClickHandler>(go, h => h.OnPointerClick(e));
                return;
            }
            for (int i = 0; i < 3; i++)
            {
                if (m_Pressed[i] == null) continue;
                e.button = (PointerEventData.InputButton)i;
                e.pointerId = -1 - i;
                Send<IDragHandler>(m_Pressed[i], h => h.OnDrag(e));
            }
        }

        GameObject Hit(PointerEventData e)
        {
            var results = new List<RaycastResult>();
            RaycastAll(e, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        static void Send<T>(GameObject go, Action<T> call)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var h in go.GetComponents<T>())
                if (!(h is Behaviour bh) || bh.isActiveAndEnabled) call(h);
        }
    }
}
