using UnityEngine;
using System.Collections.Generic;
using System;
using UIFramework;
using UnityEngine.UI;

namespace UIFramework
{
    /// <summary>
    /// Runs timed transitions between master states on this object by tweening every
    /// UIBaseStateOwner on it. It raises started and completed events.
    /// </summary>
    [Serializable]
    [DisallowMultipleComponent]
    public class UITransitionManager : MonoBehaviour
    {
        [SerializeField]
        public List<UIStateTransition> myTransitions = new List<UIStateTransition>();

        float TimeStarted = 0.0f;
        float TimeLength;
        float TimeDelay = 0.0f;

        UIMasterState fromState;
        UIMasterState toState;

        UITransitionTypeId TransitionType;


        [NonSerialized]
		public UIStateTransition EditorSelectedTransitionTo = null;
        [NonSerialized]
        public UIStateTransition ActiveTransition = null;

        /// <summary>
        /// Counts the delay as part of the run. Started at 10 with delay 0.5 and length 1, it
        /// finishes once Time.time reaches 11.5.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                return ((Time.time - TimeStarted) >= (TimeLength + TimeDelay));
            }
        }

        public float TimeElapsedSinceStart
        {
            get
            {
                // Negative while the delay is still running.
                return (Time.time - (TimeStarted + TimeDelay));
            }
        }

        public bool IsInTransition()
        {
            return ActiveTransition != null;
        }

        /// <summary>
        /// Optionally you can call this function to stop the transition immediately.
        /// It will make no adjustments to state but it will mean that transition will
        /// no longer prohibit you from applying another state.
        /// </summary>
        public void AbandonTransition()
        {
            // Moves the start far into the past, so IsFinished reports true for any transition
            // shorter than 100 seconds. Update stops once ActiveTransition is null.
            TimeStarted = -100.0f;
            ActiveTransition = null;
        }

        public UIStateManager StateManager
        {
            get
            {
                return GetComponent<UIStateManager>();
            }
        }

        bool TriggeredDelayedTransition = false;
        void Update ()
        {
            if (ActiveTransition != null)
            {
                // A delayed transition switches states only once the delay has passed. The flag
                // makes that happen once per transition.
                if ((TimeDelay > 0f) && (TriggeredDelayedTransition == false))
                {
                    if (Time.time > TimeStarted + TimeDelay)
                    {
                        TriggeredDelayedTransition = true;
                        StartTheTransition(fromState.UniqueId, toState.UniqueId);
                    }
                }

                if ((TimeDelay <= 0f) || (TriggeredDelayedTransition == true))
                {

                    foreach (var owner in GetComponents<UIBaseStateOwner>())
                    {
                        // Owners receive the start time shifted by the delay, so tween time zero
                        // is the end of the delay.
                        owner.UpdateStateTransition(TimeStarted + TimeDelay, TimeLength, TransitionType);
                    }

                    // Clearing ActiveTransition ends the updates, so the completed event fires
                    // once.
                    if (IsFinished)
                    {
                        // Cleanup
                        ActiveTransition = null;

                        // Fire event that we are done.
                        var evm = GetComponent<UIEventManager>();
                        if (evm != null)
                        {
                            evm.RaiseActions<UIEventTriggerTransitionCompleted>(UIEventArgs.None);
                        }

                    }
                    
                }
            }

        }

        // Public functions

        /// <summary>
        /// Provide the name of a UIState you wish to transition to.
        /// The system will locate the transition between your current
        /// state and the target state and it will perform this transition.
        /// </summary>
        /// <param name="newState">
        /// Name of a UIState you wish to transition to
        /// </param>
        public void TransitionTo(string newState)
        {
            var stateManager = this.gameObject.GetComponent<UIStateManager>();
            UIMasterState toState = stateManager.GetState(newState);
            UIMasterState fromState = stateManager.GetState(stateManager.ActiveState);

            // Asking for the current state does nothing.
            if (toState != fromState)
                ChangeStateWithTransitionOrImmediately(this.gameObject, fromState.UniqueId, toState.UniqueId);
        }
        /// <summary>
        /// Without a state manager the request is ignored. Without a transition manager or a
        /// matching transition, the state switches at once. A request for the transition already
        /// running is ignored. Otherwise timing is recorded and the transition starts now, or from
        /// Update when there is a delay. The same request then recurses into the managed objects.
        /// </summary>
        public static void ChangeStateWithTransitionOrImmediately(GameObject gameObject, uint fromStateId, uint toStateId)
        {

            UITransitionManager tmgr = gameObject.GetComponent<UITransitionManager>();
            UIStateManager stateMgr = gameObject.GetComponent< UIStateManager>();
            if (stateMgr == null)
            {
                Debug.Log("Warning: " + gameObject.name + " has no state manager but you are trying to change its state. Request will be ignored.");
                return;
            }
            if (tmgr == null)
            {
                stateMgr.SetActiveState(stateMgr.GetState(toStateId).StateName, true, false);
            }
            else
            {
                UIStateTransition transition = tmgr.GetTransitionBetweenStates(fromStateId, toStateId);
                if (transition == null)
                {
                    UIMasterState _toState = stateMgr.GetState(toStateId);
                    if (_toState == null)
                    {
                        _toState = stateMgr.GetState(toStateId);
                    }
                    stateMgr.SetActiveState(_toState.StateName, true, false);
                }
                else if (transition == tmgr.ActiveTransition)
                {
                    Debug.Log("Warning: " + gameObject.name + " is already transition to this state... no changes will be made.");
                }
                else
                {
                    // Reset so the next delayed transition can fire.
                    tmgr.TriggeredDelayedTransition = false;
                    tmgr.ActiveTransition = transition;
                    tmgr.TimeStarted = Time.time;
                    tmgr.TimeDelay = transition.Delay.Value;
                    tmgr.TimeLength = transition.Length.Value;
                    tmgr.TransitionType = (UITransitionTypeId)transition.TransitionStyle.Value;
                    tmgr.fromState = stateMgr.GetStateFromId(transition.From);
                    tmgr.toState = stateMgr.GetStateFromId(transition.To);

                    if (transition.Delay.Value == 0f)
                    {
                        tmgr.StartTheTransition(fromStateId, toStateId);
                    }
                }
            }



            // Only automatically change transitions if the one that has this
            // script is also the one with the controller script or if there is no controller.  This avoids nasty
            // nesting and whatnot.
            if ((stateMgr == stateMgr.Controller) || (stateMgr.Controller== null))
            {
                for (int i=0;i<stateMgr.StateManagedObjects.Count;i++)
                {
                    if (stateMgr.StateManagedObjects[i] == null)
                    {
                        // Removes destroyed entries while iterating. Stepping i back keeps the
                        // shifted element from being skipped.
                        stateMgr.StateManagedObjects.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        UITransitionManager.ChangeStateWithTransitionOrImmediately(stateMgr.StateManagedObjects[i].gameObject, fromStateId, toStateId);
                    }
                }
            }
        }



        /// <summary>
        /// Order matters: owners snapshot their current values before the active state changes,
        /// then read the new target state afterwards.
        /// </summary>
        void StartTheTransition(uint fromStateId, uint toStateId)
        {
            var myOwners = GetComponents<UIBaseStateOwner>();

            // Setup States and current transitions states so they don't pop when we tween them.
            for (int i=0;i<myOwners.Length;i++)
            {
                myOwners[i].OnBeforeTransitionStarts(); // Important step
            }

            // Update states to new final values.
            StateManager.SetActiveState(StateManager.GetState(toStateId).StateName, false, false);

            for (int i = 0; i < myOwners.Length; i++)
            {
                myOwners[i].OnAfterTransitionStarted(); // Important step
            }


            // Now fire the transition started event
            var evm = GetComponent<UIEventManager>();
            if (evm != null)
            {
                evm.RaiseActions<UIEventTriggerTransitionStarted>(UIEventArgs.None);
            }
        }


        /// <summary>
        /// Given the name of a 'from' state and a 'to' state this function will locate
        /// the transition between those two states.
        /// </summary>

        public UIStateTransition GetTransitionBetweenStates(uint from, uint toNewActiveState)
        {
            // The first match wins, so a later duplicate pair is never returned.
            for (int i=0;i<myTransitions.Count;i++)
            {
                if ((myTransitions[i].From == from) && (myTransitions[i].To == toNewActiveState))
                    return myTransitions[i];
            }
            return null;
        }

        /// <summary>
        /// Use this function to determine if there is a transition between
        /// two states.
        /// </summary>

        public bool HasTransitionBetweenStates(uint from, uint toNewActiveState)
        {
            return GetTransitionBetweenStates(from, toNewActiveState) != null;
        }

        /// <summary>
        /// Appends without checking for an existing pair.
        /// </summary>
        public void CreateTransitionsForState(UIMasterState fromState, UIMasterState toState)
        {
            UIStateTransition newTransition = new UIStateTransition();
            newTransition.ManagedBy = this;
            myTransitions.Add(newTransition);
            newTransition.From = fromState.UniqueId;
            newTransition.To = toState.UniqueId;
            newTransition.CreateStateVariables();

        }


        /// <summary>
        /// Removes only the first matching pair.
        /// </summary>
        public void RemoveTransitionsForState(UIMasterState fromState, UIMasterState toState)
        {
            for (int i=0;i<myTransitions.Count;i++)
            {
                if ((myTransitions[i].From == fromState.UniqueId) && (myTransitions[i].To == toState.UniqueId))
                {
                    myTransitions.RemoveAt(i);
                    return;
                }
            }
        }
        public void ClearAllTransitions()
        {
            myTransitions.Clear();
        }
        void Reset()
        {
            ClearAllTransitions();
        }
        
        /// <summary>
        /// Clears the list before destroying the component.
        /// </summary>
        [ContextMenu("Remove Component")]
        public void RemoveComponent()
        {
            myTransitions.Clear();
            DestroyImmediate(this);
        }
	};
}
