/*
 * View subclass whose state-change handler is empty, so it ignores every change.
 */
using alrilix.core;
using UnityEngine;

namespace alrilix.graphics
{
    public class CommonView : View
    {
        protected override void StateChangedHandler(int key, WorldObjectData data)
        {
        }
    }
}
