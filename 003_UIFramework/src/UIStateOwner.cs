/*
 * Generic base for components whose per-state settings live in a list of UIBaseState objects
 * supplied by the subclass; the first entry is the default. It implements the UIBaseStateOwner
 * operations that UIStateManager calls on every owner. These create, rename, delete, activate and
 * deactivate states by name, keeping each owner's list in step with the manager's master states.
 * Activation is tracked through each state's IsActive flag together with its event subscription,
 * and is restored after deserialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIFramework {
    public abstract class UIStateOwner<Q> : UIBaseStateOwner, ISerializationCallbackReceiver where Q: UIBaseState {
        // We assume that the first state is the default state.

        protected abstract List<Q> GetListWithMyStates();

        protected abstract void OnReset();

        /// <summary>
        /// Appends this owner's states to the caller's list in order, without clearing it first.
        /// </summary>
        public override void CreateListWithAllStates(List<UIBaseState> stateList) {
            List<Q> myStates = GetListWithMyStates();
            for (int i = 0; i != myStates.Count; i++) {
                stateList.Add(myStates[i]);
            }
        }

        public Q DefaultState {
            get {
                return GetListWithMyStates()[0];
            }
        }

        /// <summary>
        /// Editor Reset callback: replaces the list with one active, subscribed and applied default
        /// named Normal. If a UIStateManager is present, the default is renamed to the manager's
        /// default and every other manager state is created; index 0 is skipped because it is the
        /// default. The subclass OnReset runs last, once the states exist.
        /// </summary>
        protected void Reset() {
            List<Q> myStates = GetListWithMyStates();
            myStates.Clear();

            // setup properties for an initial object in the editor
            Q defaultState = Activator.CreateInstance<Q>();
            myStates.Add(defaultState);
            defaultState.StateName = "Normal";
            defaultState.StateOwner = this;
            defaultState.IsActive = true;
            defaultState.SubscribeEvents();
            defaultState.ApplyState();

            // check state manager for states to replicate
            var stateManager = GetComponent<UIStateManager>();
            if (stateManager != null) {
                defaultState.StateName = stateManager.DefaultState;
                var states = stateManager.GetAllStates(false);
                for (int i = 1; i < states.Length; i++) {
                    CreateState(states[i]);
                }
            }

            OnReset();
        }

        /// <summary>
        /// Searches states in list order and returns the first variable with that id, or null.
        /// </summary>
        public override UIStateVariableBase FindVariableId(uint id) {
            List<Q> myStates = GetListWithMyStates();
            for (int i = 0; i < myStates.Count; i++) {
                var result = myStates[i].FindVariableId(id);
                if (result != null) {
                    return result;
                }
            }
            return null;
        }

        public override void ApplyCurrentState() {
            List<Q> myStates = GetListWithMyStates();
            for (int i = 0; i != myStates.Count; i++) {
                if (myStates[i].IsActive == true) {
                    myStates[i].ApplyState();
                }
            }
        }

        public override void UnsubscribeActiveState() {
            List<Q> myStates = GetListWithMyStates();
            for (int i = 0; i != myStates.Count; i++) {
                if (myStates[i].IsActive == true) {
                    myStates[i].UnsubscribeEvents();
                    myStates[i].IsActive = false;
                }
            }
        }

        /// <summary>
        /// Activates only the first state with that name and leaves others untouched;
        /// UIStateManager.SetActiveState unsubscribes all states beforehand.
        /// </summary>
        public override void SetActiveStateAndSubscribe(string stateName) {
            List<Q> myStates = GetListWithMyStates();
            for (int i = 0; i != myStates.Count; i++) {
                if (myStates[i].StateName == stateName) {
                    myStates[i].SubscribeEvents();
                    myStates[i].IsActive = true;
                    // favor default state first, return when found rather than
                    // setting it true if the check runs again
                    return;
                }
            }
        }

        /// <summary>
        /// The i--, i++ pair leaves i at 1, so each pass removes index 1 until only the default
        /// remains. An empty or single-state list is left as it is.
        /// </summary>
        public override void ClearAllStatesExceptDefault() {
            List<Q> myStates = GetListWithMyStates();
            for (int i = 1; i < myStates.Count; i--, i++) {
                myStates.RemoveAt(i);
            }
        }

        public override void RenameStateTo(string currentName, string newName) {
            List<Q> myStates = GetListWithMyStates();
            for (int i = 0; i != myStates.Count; i++) {
                if (myStates[i].StateName == currentName) {
                    myStates[i].StateName = newName;
                    return;
                }
            }
        }

        public override void DeleteState(string currentName) {
            List<Q> myStates = GetListWithMyStates();
            for (int i = 0; i != myStates.Count; i++) {
                if (myStates[i].StateName == currentName) {
                    myStates.RemoveAt(i);
                    return;
                }
            }
        }

        public override void RenameDefaultStateTo(string newName) {
            DefaultState.StateName = newName;
        }

        public Q GetState(string stateName) {
            List<Q> myStates = GetListWithMyStates();
            for (int i = 0; i < myStates.Count; i++) {
                if (myStates[i].StateName == stateName) {
                    return myStates[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first active state. If none is active, the default at index 0 is marked
        /// active and returned, so later calls find it directly.
        /// </summary>
        public Q GetActiveState() {
            List<Q> myStates = GetListWithMyStates();
            for (int i = 0; i < myStates.Count; i++) {
                if (myStates[i].IsActive == true) {
                    return myStates[i];
                }
            }
            if (DefaultState != null) {
                DefaultState.IsActive = true;
                return DefaultState;
            }
            Debug.Log("Warning, failed to find active or default state");
            return null;
        }

        /// <summary>
        /// The new state is added, named and given its owner before the default state receives it
        /// through BindIncomingStateToSelf; a default must already exist.
        /// </summary>
        public override void CreateState(string exactName) {
            Q newState = Activator.CreateInstance<Q>();
            GetListWithMyStates().Add(newState);
            newState.StateName = exactName;
            newState.StateOwner = this;
            DefaultState.BindIncomingStateToSelf(newState);
        }


        /// <summary>
        /// Event subscriptions are not stored in serialized data, so states flagged active after
        /// loading subscribe again here.
        /// </summary>
        public void OnAfterDeserialize() {
            List<Q> myStates = GetListWithMyStates();
            for (int i = 0; i != myStates.Count; i++) {
                if (myStates[i].IsActive == true) {
                    myStates[i].SubscribeEvents();
                }
            }
        }

        public void OnBeforeSerialize() {

        }
    }
}
