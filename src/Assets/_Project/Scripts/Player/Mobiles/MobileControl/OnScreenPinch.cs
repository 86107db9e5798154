/*
 * Turns a two-finger pinch over this UI element into an axis value sent to an on-screen control
 * path, by default a gamepad right trigger. It sends the neutral value when the fingers hold
 * still, higher as they spread and lower as they close. Fingers reach a shared position map either
 * through EventSystem pointer callbacks or, in isolated mode, through private InputActions that
 * raycast for themselves; the two paths exclude each other. Once two fingers are registered, every
 * move compares the current gap with the previous one and sends the change, and losing a finger
 * ends the pinch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.OnScreen;
using UnityEngine.InputSystem.EnhancedTouch;

namespace alrilix.input
{
    [AddComponentMenu("Input/On-Screen Pinch")]
    public class OnScreenPinch : OnScreenControl, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [Tooltip("Максимальное изменение (в пикселях) между пальцами, которое будет отображаться как полное значение 1.\nБольше расстояние – приближение, меньше – отдаление.")]
        [Min(1)]
        [SerializeField] private float m_MaxGapDelta = 250f;

        [Tooltip("Значение, которое будет отправлено при «спокойных» пальцах (рекомендуется 0.5 для симметрии зум-in / зум-out).")]
        [Range(0f, 1f)]
        [SerializeField] private float m_NeutralValue = 0.5f;

        [SerializeField, Tooltip("Сбрасывать ли значение в нейтраль, когда жест завершён.")]
        private bool m_ResetOnRelease = true;

        [SerializeField, Tooltip("Установите true, чтобы использовать изолированные InputActions и избежать отмены события при auto-switch у PlayerInput.")]
        private bool m_UseIsolatedInputActions = false;

        [SerializeField] private InputAction m_PointerDownAction;
        [SerializeField] private InputAction m_PointerMoveAction;

        /// <summary>
        /// Third and later fingers are ignored by RegisterFinger.
        /// </summary>
        private const int kMaxFingers = 2;
        /// <summary>
        /// Keyed by pointer id on the EventSystem path and by device id on the isolated path.
        /// </summary>
        private readonly Dictionary<int, Vector2> m_FingerPos = new Dictionary<int, Vector2>(capacity: kMaxFingers);
        /// <summary>
        /// Gap at the previous evaluation, so each sent value reflects movement since the last
        /// update rather than since the pinch began.
        /// </summary>
        private float m_PrevGap;
        private bool m_IsPinching;
        private bool m_IsIsolationActive;
        private TouchControl m_TouchControl;
        private List<RaycastResult> m_RaycastResults;
        private PointerEventData m_PointerEventData;

        [SerializeField, InputControl(layout = "Axis")]
        private string m_ControlPath = "<Gamepad>/rightTrigger";

        /// <summary>
        /// OnScreenControl uses this path to pick the control that SendValueToControl drives.
        /// </summary>
        protected override string controlPathInternal
        {
            get => m_ControlPath;
            set => m_ControlPath = value;
        }

        private void Awake()
        {
            // Touch simulation lets mouse and pen input act as touchscreen input.
            EnhancedTouchSupport.Enable();
            TouchSimulation.Enable();
        }

        private void Start()
        {
            // The rest applies only in isolated mode and creates default actions when none with
            // bindings were assigned.
            if (!m_UseIsolatedInputActions) return;

            m_RaycastResults = new List<RaycastResult>();
            m_PointerEventData = new PointerEventData(EventSystem.current);

            if (m_PointerDownAction == null || m_PointerDownAction.bindings.Count == 0)
            {
                // PassThrough makes performed fire on both press and release, which
                // OnPointerChanged splits by pressed state.
                if (m_PointerDownAction == null || m_PointerDownAction.type != InputActionType.PassThrough)
                {
                    var tempBindings = m_PointerDownAction?.bindings;
                    m_PointerDownAction = new InputAction(type: InputActionType.PassThrough);
                    if (tempBindings != null)
                    {
                        foreach (var b in tempBindings.Value) m_PointerDownAction.AddBinding(b);
                    }
                }

                m_PointerDownAction.AddBinding("<Mouse>/leftButton");
                m_PointerDownAction.AddBinding("<Pen>/tip");
                m_PointerDownAction.AddBinding("<Touchscreen>/touch*/press");
                m_PointerDownAction.AddBinding("<XRController>/trigger");
            }

            if (m_PointerMoveAction == null || m_PointerMoveAction.bindings.Count == 0)
            {
                m_PointerMoveAction ??= new InputAction();
                m_PointerMoveAction.AddBinding("<Mouse>/position");
                m_PointerMoveAction.AddBinding("<Pen>/position");
                m_PointerMoveAction.AddBinding("<Touchscreen>/touch*/position");
            }

            // Only the press action is subscribed here; moves are listened to just while a press
            // over this element is active.
            m_PointerDownAction.performed += OnPointerChanged;
            m_PointerDownAction.Enable();
            m_PointerMoveAction.Enable();
        }

        private void OnDestroy()
        {
            if (!m_UseIsolatedInputActions) return;

            // Removing a move handler that is not attached has no effect, so this also runs
            // cleanly after a session ended.
            m_PointerDownAction.performed -= OnPointerChanged;
            m_PointerMoveAction.performed -= OnPointerMoveIso;
            m_PointerDownAction.Disable();
            m_PointerMoveAction.Disable();
        }

        #region Pointer events

        public void OnPointerDown(PointerEventData eventData)
        {
            // Isolated mode ignores these callbacks so a finger is not counted twice.
            if (m_UseIsolatedInputActions) return;
            RegisterFinger(eventData.pointerId, eventData.position);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (m_UseIsolatedInputActions) return;
            UpdateFinger(eventData.pointerId, eventData.position);
            EvaluatePinch();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (m_UseIsolatedInputActions) return;
            DeregisterFinger(eventData.pointerId);
        }

        #endregion

        #region Isolated InputActions

        private void OnPointerChanged(InputAction.CallbackContext ctx)
        {
            if (ctx.control.IsPressed())
                IsolatedPointerDown(ctx);
            else
                IsolatedPointerUp(ctx);
        }

        private void IsolatedPointerDown(InputAction.CallbackContext ctx)
        {
            // While a session is active, further presses are ignored.
            if (m_IsIsolationActive) return;

            var pos = ctx.control switch
            {
                { parent: TouchControl t } => t.position.ReadValue(),
                { device: Pointer p } => p.position.ReadValue(),
                _ => Vector2.zero
            };

            m_PointerEventData.position = pos;
            // Proceeds only when this exact GameObject is among the raycast hits; hits on its
            // children do not count.
            EventSystem.current.RaycastAll(m_PointerEventData, m_RaycastResults);
            var isOverSelf = false;
            foreach (var r in m_RaycastResults)
            {
                if (r.gameObject == gameObject)
                {
                    isOverSelf = true;
                    break;
                }
            }

            if (!isOverSelf) return;

            if (ctx.control.parent is TouchControl touch)
            {
                m_TouchControl = touch;
                // Narrows the move action to this touch's position so only that touch drives it.
                m_PointerMoveAction.ApplyBindingOverride(touch.path + "/position", null, "<Touchscreen>/touch*/position");
            }

            m_PointerMoveAction.performed += OnPointerMoveIso;
            m_IsIsolationActive = true;

            var deviceId = ctx.control.device.deviceId;
            RegisterFinger(deviceId, pos);
        }

        private void OnPointerMoveIso(InputAction.CallbackContext ctx)
        {
            if (!(ctx.control.device is Pointer pointer)) return;

            var pos = pointer.position.ReadValue();
            // With a touch tracked, moves from other touches are dropped.
            if (m_TouchControl != null && ctx.control.parent != m_TouchControl) return;

            var id = pointer.deviceId;
            UpdateFinger(id, pos);
            EvaluatePinch();
        }

        private void IsolatedPointerUp(InputAction.CallbackContext ctx)
        {
            if (!m_IsIsolationActive) return;
            // A release is ignored while the tracked touch is still in progress.
            if (m_TouchControl != null && m_TouchControl.isInProgress) return;

            var id = ctx.control.device.deviceId;
            DeregisterFinger(id);

            m_PointerMoveAction.performed -= OnPointerMoveIso;
            if (m_TouchControl != null)
            {
                // Removes the override, restoring the wildcard touch position binding.
                m_PointerMoveAction.ApplyBindingOverride(null, null, "<Touchscreen>/touch*/position");
                m_TouchControl = null;
            }

            m_IsIsolationActive = false;
        }
        #endregion

        #region Finger logic

        private void RegisterFinger(int id, Vector2 pos)
        {
            // At the cap a new finger is ignored; reaching two fingers records the starting gap so
            // the first move compares against it.
            if (m_FingerPos.Count >= kMaxFingers) return;

            m_FingerPos[id] = pos;
            if (m_FingerPos.Count == kMaxFingers)
            {
                m_PrevGap = Gap();
                m_IsPinching = true;
            }
        }

        private void UpdateFinger(int id, Vector2 pos)
        {
            // Moves from unregistered fingers are ignored.
            if (!m_FingerPos.ContainsKey(id)) return;
            m_FingerPos[id] = pos;
        }

        private void DeregisterFinger(int id)
        {
            // Only the release of a registered finger ends the pinch and, when enabled, sends the
            // neutral value so the control rests.
            if (!m_FingerPos.Remove(id)) return;

            if (m_FingerPos.Count < kMaxFingers)
            {
                m_IsPinching = false;
                if (m_ResetOnRelease)
                    SendValueToControl(m_NeutralValue);
            }
        }

        private void EvaluatePinch()
        {
            if (!m_IsPinching || m_FingerPos.Count < kMaxFingers) return;

            float gap = Gap();
            float delta = gap - m_PrevGap;
            m_PrevGap = gap;

            // With neutral 0.5 and max 250, a gap growing from 250 to 300 gives 0.5 + 50 / 250 =
            // 0.7; shrinking by 125 or more in one step gives 0.
            float normalized = Mathf.Clamp01(m_NeutralValue + delta / m_MaxGapDelta);
            SendValueToControl(normalized);
        }

        private float Gap()
        {
            // Uses the first two entries; callers only reach it with exactly two fingers
            // registered.
            var e = m_FingerPos.GetEnumerator();
            e.MoveNext(); var a = e.Current.Value;
            e.MoveNext(); var b = e.Current.Value;
            return Vector2.Distance(a, b);
        }

        #endregion
    }
}
