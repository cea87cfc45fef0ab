/*
 * Keeps a GameObject's named master states and which one is active. It propagates creation,
 * renaming, activation and reset to the UIBaseStateOwner components on the same GameObject and to
 * the managers listed in StateManagedObjects. Activation unsubscribes every owner, records the new
 * name, resubscribes owners to it, recurses into managed objects and then transforms state
 * variables. ChangeStateManagerTo rewires the controller link and rebuilds this object's states,
 * copying names and unique ids from the new controller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIFramework {
    [AddComponentMenu("")]
    [DisallowMultipleComponent]
    public class UIStateManager : MonoBehaviour {


        // Main Controller that specifies the states
        [SerializeField]
        public UIStateManager Controller;
        /// <summary>
        /// Source of ids for new master states; it is post-incremented, so its current value is the
        /// id handed out.
        /// </summary>
        [SerializeField]
        public uint StateReferenceCounter = 1;

        // if this is the main controller, then it will 
        // also reference other state managers who copy it
        [SerializeField]
        public List<UIStateManager> StateManagedObjects = new List<UIStateManager>();

        [SerializeField]
        private string _ActiveState = "Normal";

        /// <summary>
        /// Name of the state at index 0, treated as the default; States must not be empty.
        /// </summary>
        public string DefaultState {
            get {
                return States[0].StateName;
            }
        }

        public string ActiveState {
            get {
                return _ActiveState;
            }
        }

        public int StateCount {
            get {
                return States.Count;
            }
        }

        /// <summary>
        /// Every manager starts with a single default state named Normal with id 1.
        /// </summary>
        [SerializeField]
        public List<UIMasterState> States = new List<UIMasterState>() {
            new UIMasterState("Normal", 1)
        };

        public UIMasterState GetStateFromId(uint id) {
            for (int i = 0; i != States.Count; i++) {
                if (States[i].UniqueId == id) return States[i];
            }

            return null;
        }

        /// <summary>
        /// Returns 0, the default's index, when no state has the id, so a miss looks the same as
        /// the default.
        /// </summary>
        public int GetStateIndex(uint stateId) {
            for (int i = 0; i != States.Count; i++) {
                if (States[i].UniqueId == stateId) {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Names come back in list order, skipping any listed in removeStates. The Default suffix
        /// is added only if the first surviving name is the real default; with states Normal and
        /// Hover and Normal removed, the result is just Hover.
        /// </summary>
        public string[] GetAllStates(bool showFirstAsDefault, string[] removeStates = null) {
            var r = new List<string>();
            for (int i = 0; i != States.Count; i++) {
                if (removeStates == null || System.Array.IndexOf(removeStates, States[i].StateName) < 0) {
                    r.Add(States[i].StateName);
                }
            }
            if (showFirstAsDefault && r.Count > 0 && r[0] == DefaultState) {
                r[0] = r[0] + " (Default)";
            }
            return r.ToArray();
        }

        public UIMasterState GetState(string exactName) {
            for (int i = 0; i != States.Count; i++) {
                if (States[i].StateName == exactName) {
                    return States[i];
                }
            }

            return null;
        }

        public UIMasterState GetState(uint stateId) {
            for (int i = 0; i != States.Count; i++) {
                if (States[i].UniqueId == stateId) {
                    return States[i];
                }
            }

            return null;
        }

        public bool IsStateActive(string exactName) {
            if (_ActiveState == exactName) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A manager with no controller, or whose controller is itself, counts as its own
        /// controller.
        /// </summary>
        public bool IsControllerOfSelf() {
            if (Controller == null) {
                return true;
            }
            if (Controller == this) {
                return true;
            }
            return false;
        }

        protected void Reset() {
        }

        private void Update() {
        }

        /// <summary>
        /// Returns false without changes if any state already uses newStateName, which includes
        /// renaming a state to its own name. Otherwise it renames the active name and the master
        /// state. Managed copies are renamed only when this manager is its own controller. Every
        /// owner component on this GameObject is renamed too.
        /// </summary>
        public bool RenameStateTo(string currentStateName, string newStateName) {
            // handle self
            for (int i = 0; i != States.Count; i++) {
                if (States[i].StateName == newStateName) {
                    return false;
                }
            }

            if (_ActiveState == currentStateName) {
                _ActiveState = newStateName;
            }

            var targetState = GetState(currentStateName);
            for (int i = 0; i != States.Count; i++) {
                if (States[i].StateName == currentStateName) {
                    States[i].StateName = newStateName;
                    // rename my copies
                    if (IsControllerOfSelf()) {
                        for (int j = 0; j < StateManagedObjects.Count; j++) {
                            // A destroyed entry is removed and the index stepped back so the
                            // element shifted into this slot is not skipped; the same pattern
                            // recurs below.
                            if (StateManagedObjects[j] == null) {
                                StateManagedObjects.RemoveAt(j);
                                j--;
                            } else {
                                StateManagedObjects[j].RenameStateTo(currentStateName, newStateName);
                            }
                        }
                    }
                }
            }
            foreach (var curComp in gameObject.GetComponents<UIBaseStateOwner>()) {
                curComp.RenameStateTo(currentStateName, newStateName);
            }
            return true;
        }

        public void ApplyCurrentState() {
            UIHelpers.TransformAllStateVariables(gameObject);
        }

        // Sets the active state of the game object to the new state if requiredStateToBeActive is the active state
        public void SetActiveStateIfStateIsActive(string newState, string requiredStateToBeActive, bool applyStateTransform = true) {
            if (IsStateActive(requiredStateToBeActive)) {
                SetActiveState(newState, applyStateTransform, true);
            }
        }

        // Sets the active state of the game object to the new state if newState is not the active state
        public void SetActiveStateIfNotActive(string newState, bool applyStateTransform = true) {
            if (newState != _ActiveState) {
                SetActiveState(newState, applyStateTransform, true);
            }
        }

        /// <summary>
        /// Deactivates and unsubscribes every UIBaseState component here and in managed objects,
        /// leaving the active name null. Afterwards IsStateActive is false for any non-null name,
        /// and SetActiveStateIfNotActive always switches.
        /// </summary>
        public void ResetStatesToNothing() {
            // update self
            var stateSubscribers = gameObject.GetComponents<UIBaseState>();
            for (int i = 0; i < stateSubscribers.Length; i++) {
                stateSubscribers[i].UnsubscribeEvents();
                stateSubscribers[i].IsActive = false;
            }

            // update objects that are controlled by this state
            for (int i = 0; i < StateManagedObjects.Count; i++) {
                if (StateManagedObjects[i] == null) {
                    StateManagedObjects.RemoveAt(i);
                    i--;
                } else {
                    StateManagedObjects[i].ResetStatesToNothing();
                }
            }
            _ActiveState = null;
        }

        private void AbandonTransitions() {
            var transitionManager = GetComponent<UITransitionManager>();
            if (transitionManager != null) {
                transitionManager.AbandonTransition();
            }
        }

        /// <summary>
        /// Running transitions are abandoned first when variables will be transformed. All owners
        /// are unsubscribed before the name changes, then resubscribed to the new name. An owner
        /// with no state of that name ends with none active, and its GetActiveState then falls back
        /// to its default. Managed objects are switched with default arguments, so they abandon
        /// transitions and transform variables even when transformVariables is false here.
        /// </summary>
        public void SetActiveState(string newState, bool transformVariables = true, bool applyOnStateManagedObjects = true) {
            if (transformVariables) {
                AbandonTransitions();
            }
            // Update subs for this manager:
            var stateOwners = gameObject.GetComponents<UIBaseStateOwner>();
            for (int i = 0; i < stateOwners.Length; i++) {
                stateOwners[i].UnsubscribeActiveState();
            }
            _ActiveState = newState;
            for (int i = 0; i < stateOwners.Length; i++) {
                stateOwners[i].SetActiveStateAndSubscribe(_ActiveState);
            }

            // Update state managed objects
            if (applyOnStateManagedObjects) {
                for (int i = 0; i < StateManagedObjects.Count; i++) {
                    if (StateManagedObjects[i] == null) {
                        StateManagedObjects.RemoveAt(i);
                        i--;
                    } else {
                        StateManagedObjects[i].SetActiveState(newState);
                    }
                }
            }

            if (transformVariables) {
                UIHelpers.TransformAllStateVariables(gameObject);
            }
        }

        /// <summary>
        /// Returns null and logs a warning when the name already exists. Otherwise the new master
        /// state takes the next counter id, each owner component gets a matching state, and managed
        /// objects repeat the creation recursively.
        /// </summary>
        public UIMasterState CreateStateForSelfAndStateManaged(string newName) {
            // check for duplicate
            if (GetState(newName) != null) {
                Debug.LogWarning("State '" + newName + "' already exists, aborting creation");
                return null;
            }

            // create on the object itself
            var r = new UIMasterState(newName, StateReferenceCounter++);
            States.Add(r);

            // create on all subscribers
            foreach (UIBaseStateOwner c in gameObject.GetComponents<UIBaseStateOwner>()) {
                c.CreateState(newName);
            }

            // create on all state managed objects
            for (int i = 0; i < StateManagedObjects.Count; i++) {
                if (StateManagedObjects[i] == null) {
                    StateManagedObjects.RemoveAt(i);
                    i--;
                } else {
                    StateManagedObjects[i].CreateStateForSelfAndStateManaged(newName);
                }
            }
            return r;
        }

        /// <summary>
        /// Does nothing when the controller is unchanged. Otherwise event triggers and actions on
        /// this object are destroyed, and each former managed object becomes its own controller.
        /// The old link is removed, and a null or self controller registers nowhere.
        /// </summary>
        public void ChangeStateManagerTo(UIStateManager newStateManager) {
            if (newStateManager == Controller) {
                return;
            }

            // remove behaviours on the object
            foreach (UIEventBaseTrigger c in gameObject.GetComponents<UIEventBaseTrigger>()) {
                DestroyImmediate(c);
            }
            foreach (UIEventBaseAction c in gameObject.GetComponents<UIEventBaseAction>()) {
                DestroyImmediate(c);
            }

            // clear it's children
            for (int i = 0; i < StateManagedObjects.Count; i++) {
                StateManagedObjects[i].Controller = StateManagedObjects[i];
            }
            StateManagedObjects.Clear();

            // remove connection to past controller
            if (Controller != null) {
                Controller.StateManagedObjects.Remove(this);
            }

            // link if it should be linked:
            if (newStateManager != null && newStateManager != this) {
                newStateManager.StateManagedObjects.Add(this);
            }

            // assign new state manager
            Controller = newStateManager;
            // States are rebuilt from a single fresh default. Owners drop all but their default
            // and rename it to the controller's first state name, or to Normal when unlinked.
            States.Clear();
            _ActiveState = null;

            // create default
            UIMasterState newDefaultState = new UIMasterState("Normal", StateReferenceCounter++);
            States.Add(newDefaultState);

            // add state to state subscribers
            var allStateComponents = gameObject.GetComponents<UIBaseStateOwner>();
            for (int i = 0; i < allStateComponents.Length; i++) {
                allStateComponents[i].ClearAllStatesExceptDefault();
                if (newStateManager != null) {
                    allStateComponents[i].RenameDefaultStateTo(Controller.States[0].StateName);
                } else {
                    allStateComponents[i].RenameDefaultStateTo("Normal");
                }
            }

            // Handle setup with parent state manager:
            if (Controller != null && newStateManager != this) {
                // set and create default state
                newDefaultState.StateName = Controller.States[0].StateName;
                newDefaultState.UniqueId = Controller.States[0].UniqueId;
                // create all states available from controller
                for (int i = 1; i < Controller.States.Count; i++) {
                    // Each further controller state is created here and on the owners. Its counter
                    // id is then overwritten with the controller's, so id lookups such as
                    // GetStateFromId agree across linked managers.
                    var resultState = CreateStateForSelfAndStateManaged(Controller.States[i].StateName);
                    resultState.UniqueId = Controller.States[i].UniqueId;
                }
            }

            // apply changes:

            if (newStateManager == this || newStateManager == null) {
                // Unlinked or self-controlled objects start in their default state; linked ones
                // follow the controller's current state.
                SetActiveState(States[0].StateName);
            } else if (newStateManager != null) {
                SetActiveState(newStateManager.ActiveState);
            }
        }
    }
}
