/*
 * Base for world objects driven by a state machine keyed by strings. Init with world object data
 * restores the states and current state from the FSM snapshot, then configures a NavMeshAgent if
 * one is present. Each transition exits the old state, enters the new one, and raises
 * OnStateTransition with the old and new names.
 */
using System;
using System.Collections.Generic;
using alrilix.core;
using UnityEngine;
using UnityEngine.AI;

namespace alrilix.core
{
    public abstract class StateMachineAgent : WorldObject
    {
        [SerializeField] protected string entryState = "Approach";

        protected Dictionary<string, BaseState> States = new Dictionary<string, BaseState>();
        private Transform thisTransform;
        public Transform GetTransform => thisTransform;

        protected BaseState currentState;

        public string CurrentStateName => currentState?.StateName;
        /// <summary>
        /// Reverse lookup by value: returns the first key mapped to the current state object, or
        /// null when no key maps to it.
        /// </summary>
        public string CurrentStateKey => States.KeyByValue(currentState);

        public virtual event Action<string, string> OnStateTransition;

        public override void Init(WorldObjectData objectData)
        {
            base.Init(objectData);

            if (objectData.FSM != null)
            {
                Init(objectData.FSM.states, objectData.FSM.entryState, objectData.FSM.endState, objectData.FSM.currentState);
            }
            else
            {
                // Empty names mean no state is entered, and States ends up null.
                Init(null, string.Empty, string.Empty, string.Empty);
            }

            if (TryGetComponent<NavMeshAgent>(out var agent))
            {
                // The agent neither rotates the transform nor aligns its up axis. Warp places the
                // agent at the saved position.
                agent.updateRotation = false;
                agent.updateUpAxis = false;

                if (objectData.position.HasValue)
                {
                    agent.Warp(objectData.position.Value);
                }
            }
        }

        public virtual void Init()
        {
            thisTransform = transform;
        }

        public virtual void Init(Dictionary<string, BaseState> states, string entryState, string endState, string currentState)
        {
            Init();

            States = states;
            this.entryState = entryState;

            // A saved current state takes priority over the entry state, so a restored agent
            // resumes where it was.
            if (currentState != string.Empty)
            {
                TransitionToState(currentState);
                return;
            }

            if (entryState != string.Empty)
            {
                TransitionToState(entryState);
            }
        }

        public virtual void TransitionToState(string stateName)
        {
            // The event's first argument is the old state's StateName, while the second is the key
            // passed in; the two need not be the same kind of string.
            string oldState = CurrentStateName;

            currentState?.ExitState(this);
            // An unknown key throws KeyNotFoundException after the old state has already been
            // exited.
            currentState = States[stateName];
            currentState.EnterState(this);

            OnStateTransition?.Invoke(oldState, stateName);
        }

        public override bool Weaved()
        {
            return true;
        }
    }
}
