/*
 * On becoming the local player, this creates and enables its own input actions, sets up FreeFly
 * and Inventory, and hands the current inventory item to FreeFly.UseItem on each Interact press;
 * destroying the object disables the actions.
 */
using alrilix.core;
using alrilix.economy;
using alrilix.game;
using Cysharp.Threading.Tasks;

namespace KinematicCharacterController.Examples
{
    public class ExamplePlayer : WorldObject
    {
        public Inventory Inventory { get; private set; }
        public alrilix.input.InputSystem Input { get; private set; }
        public FreeFly FreeFly { get; private set; }

        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
            Input = new alrilix.input.InputSystem();
            Input.Enable();
            Inventory = GetComponent<Inventory>();
            FreeFly = GetComponent<FreeFly>();
            FreeFly.Init(this);
            Inventory.Init(this, null);
            Input.Player.Interact.started += _ => FreeFly.UseItem(Inventory.CurrentItem).Forget();
        }

        private void OnDestroy()
        {
            // Input is set only once OnStartLocalPlayer has run, so it can still be null here.
            Input?.Disable();
        }
    }
}
