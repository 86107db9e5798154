/*
 * Base for NPCs that publish every state transition as a world-object snapshot. The snapshot is
 * marked important and holds the key, position and full state-machine data.
 */
using alrilix.core;
using UnityEngine;

namespace alrilix.game
{
    public abstract class NPC : StateMachineAgent
    {
        public abstract void Visit();

        public override void TransitionToState(string stateName)
        {
            // The base transition runs first so that CurrentStateKey in the snapshot already names
            // the new state.
            base.TransitionToState(stateName);
            this.StateChangedCallback();
        }
        public void StateChangedCallback()
        {
            var worldData = new WorldObjectData
            {
                important = true,
                CurrentState = WorldObjectData.State.Exist,
                Key = GetKey(),
                position = GetTransform.position,
                FSM = new FSMData()
                {
                    currentState = CurrentStateKey,
                    entryState = this.entryState,
                    states = this.States,
                }
            };

            CallStateChanged(worldData);
        }
    }
}
