/*
 * Abstract state for a StateMachineAgent, with entry and exit hooks; its name is skipped by JSON
 * serialization.
 */
using Newtonsoft.Json;
namespace alrilix.core
{
    public abstract class BaseState
    {
        [JsonIgnore] public virtual string StateName => "Base";
        public abstract void EnterState(StateMachineAgent agent);
        public abstract void ExitState(StateMachineAgent agent);
    }
}
