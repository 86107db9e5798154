/*
 * Finds points on an object's collider bounds. It can find the top, bottom, left, right or center
 * of the colliders on the object and its children, or the bounding-box corner farthest along a
 * direction. Both methods gather colliders with GetComponentsInChildren and work on each
 * collider's axis-aligned world-space bounds. GetExtremePoint returns a point in the object's
 * local space. GetExtremePointInDirection returns a world-space point.
 */
using UnityEngine;

namespace alrilix.core
{
    public static class ColliderUtils
    {
        public enum ExtremePointType
        {
            Top,
            Bottom,
            Left,
            Right,
            Center
        }

        public static Vector3 GetExtremePoint(GameObject obj, ExtremePointType extremePointType)
        {
            Collider[] colliders = obj.GetComponentsInChildren<Collider>();
            if (colliders.Length == 0)
                return Vector3.zero;

            // Center merges every bounds into one box with Encapsulate, so the result is the
            // middle of the union, not the average of the collider centers.
            if (extremePointType == ExtremePointType.Center)
            {
                Bounds combinedBounds = colliders[0].bounds;
                for (int i = 1; i < colliders.Length; i++)
                    combinedBounds.Encapsulate(colliders[i].bounds);
                return obj.transform.InverseTransformPoint(combinedBounds.center);
            }

            // The search starts at the first collider's center, and a side point replaces it only
            // when some bounds reach past the current best. For Top, a box whose max.y is 3 beats
            // a start at y 1, and the result takes that box's center x and z with y set to 3.
            Vector3 extremePoint = colliders[0].bounds.center;

            foreach (Collider col in colliders)
            {
                Bounds bounds = col.bounds;

                switch (extremePointType)
                {
                    case ExtremePointType.Top: if (bounds.max.y > extremePoint.y) extremePoint = new Vector3(bounds.center.x, bounds.max.y, bounds.center.z); break;
                    case ExtremePointType.Bottom: if (bounds.min.y < extremePoint.y) extremePoint = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z); break;
                    case ExtremePointType.Left: if (bounds.min.x < extremePoint.x) extremePoint = new Vector3(bounds.min.x, bounds.center.y, bounds.center.z); break;
                    case ExtremePointType.Right: if (bounds.max.x > extremePoint.x) extremePoint = new Vector3(bounds.max.x, bounds.center.y, bounds.center.z); break;
                }
            }

            // The world-space winner is converted into obj's local space. With no colliders, the
            // method returns zero rather than a converted point.
            return obj.transform.InverseTransformPoint(extremePoint);
        }

        public static Vector3 GetExtremePointInDirection(GameObject obj, Vector3 direction)
        {
            direction = direction.normalized;
            Collider[] colliders = obj.GetComponentsInChildren<Collider>();
            if (colliders.Length == 0)
            {
                Debug.LogWarning("No colliders found on object.");
                return obj.transform.position;
            }

            // The result stays in world space, unlike GetExtremePoint. With no colliders, the
            // method logs a warning and returns the object's world position.
            Vector3 extremePoint = Vector3.zero;
            float maxDistance = float.NegativeInfinity;

            foreach (Collider col in colliders)
            {
                Bounds b = col.bounds;

                Vector3 min = b.min;
                Vector3 max = b.max;

                Vector3[] corners = new Vector3[8];
                corners[0] = new Vector3(min.x, min.y, min.z);
                corners[1] = new Vector3(max.x, min.y, min.z);
                corners[2] = new Vector3(min.x, max.y, min.z);
                corners[3] = new Vector3(min.x, min.y, max.z);
                corners[4] = new Vector3(max.x, max.y, min.z);
                corners[5] = new Vector3(min.x, max.y, max.z);
                corners[6] = new Vector3(max.x, min.y, max.z);
                corners[7] = new Vector3(max.x, max.y, max.z);

                foreach (Vector3 corner in corners)
                {
                    // The dot product measures how far the corner lies along the unit direction
                    // from the world origin. For direction (1,0,0), a corner at x 5 beats one at x
                    // 2.
                    float dot = Vector3.Dot(corner, direction);
                    if (dot > maxDistance)
                    {
                        maxDistance = dot;
                        extremePoint = corner;
                    }
                }
            }

            return extremePoint;
        }
    }
}
