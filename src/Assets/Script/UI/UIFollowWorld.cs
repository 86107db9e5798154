/*
 * Keeps a screen-space UI element over a world object by projecting the target's position plus a
 * collider-derived offset through the main camera each frame.
 */
using alrilix.core;
using UnityEngine;

namespace alrilix.ui
{
    public class UIFollowWorld : MonoBehaviour
    {
        private Transform target;
        private RectTransform rectTransform;
        private Camera currentCamera;
        Vector3 offset = Vector3.zero;
        
        public void Init(Transform worldTarget,
            ColliderUtils.ExtremePointType extremePoint = ColliderUtils.ExtremePointType.Center)
        {
            target = worldTarget;
            rectTransform = GetComponent<RectTransform>();
            currentCamera = Camera.main;
            // The offset is computed once here and then added to the target's position every
            // frame.
            offset = ColliderUtils.GetExtremePoint(worldTarget.gameObject, extremePoint);
        }


        /// <summary>
        /// Runs after Update-time movement, so the label uses this frame's target position; before
        /// Init, target is null and nothing moves.
        /// </summary>
        void LateUpdate()
        {
            if (target == null)
            {
                return;
            }

            Vector3 screenPos = currentCamera.WorldToScreenPoint(target.position + offset);
            rectTransform.position = screenPos;
        }
    }
}
