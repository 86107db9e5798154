/*
 * A contract for objects that take their state from a WorldObjectData in Init.
 */
namespace alrilix.core
{
    public interface IWorldSerializable
    {
        void Init(WorldObjectData objectData);
    }
}
