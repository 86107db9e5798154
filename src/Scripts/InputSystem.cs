/*
 * Holds two actions, Interact on the left mouse button and HotbarSelected on number keys 1 to 9,
 * and enables or disables both together.
 */
using UnityEngine.InputSystem;

namespace alrilix.input
{
    public class InputSystem
    {
        public PlayerActions Player { get; } = new PlayerActions();

        public void Enable()
        {
            Player.Interact.Enable();
            Player.HotbarSelected.Enable();
        }

        public void Disable()
        {
            Player.Interact.Disable();
            Player.HotbarSelected.Disable();
        }

        public class PlayerActions
        {
            public InputAction Interact { get; } = new InputAction("Interact", InputActionType.Button, "<Mouse>/leftButton");
            public InputAction HotbarSelected { get; } = new InputAction("HotbarSelected", InputActionType.Button);

            public PlayerActions()
            {
                // Keys 1 through 9 are added in order, so binding index i - 1 is key i; key 0 gets
                // no binding.
                for (int i = 1; i <= 9; i++)
                {
                    HotbarSelected.AddBinding("<Keyboard>/" + i);
                }
            }
        }
    }
}
