/*
 * A contract with one event passing an ExamplePlayer and an object argument.
 */
using KinematicCharacterController.Examples;

namespace alrilix.core
{
    public interface IHandVisitable
    {
        event System.Action<ExamplePlayer, object> OnLeave;
    }
}
