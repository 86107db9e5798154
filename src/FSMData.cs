/*
 * Serializable snapshot of a state machine: its states by key, plus the current, entry and end
 * state keys.
 */
using System.Collections.Generic;

namespace alrilix.core
{
    [System.Serializable]
    public class FSMData
    {
        public string currentState;
        public string entryState;
        public string endState;
        public Dictionary<string, BaseState> states;
    }
}
