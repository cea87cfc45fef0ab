using System.Collections.Generic;
using UnityEngine;

namespace UIFramework
{
    /// <summary>
    /// A component that owns one state per named state of its UIStateManager and applies the active one
    /// </summary>
    public abstract class UIBaseStateOwner : MonoBehaviour
    {
        /// <summary>
        /// The id the next variable created in one of this owner's states gets
        /// </summary>
        [SerializeField] public uint VariableRefCounter = 1;

        public abstract void CreateListWithAllStates(List<UIBaseState> stateList);
        public abstract UIStateVariableBase FindVariableId(uint id);
        public abstract void ApplyCurrentState();
        public abstract void UnsubscribeActiveState();
        public abstract void SetActiveStateAndSubscribe(string stateName);
        public abstract void ClearAllStatesExceptDefault();
        public abstract void RenameStateTo(string currentName, string newName);
        public abstract void DeleteState(string currentName);
        public abstract void RenameDefaultStateTo(string newName);
        public abstract void CreateState(string exactName);

        /// <summary>
        /// Captures what is on screen before the states switch, so that nothing pops
        /// </summary>
        public abstract void OnBeforeTransitionStarts();

        /// <summary>
        /// Applies what is not tweened, once the new state is active
        /// </summary>
        public abstract void OnAfterTransitionStarted();

        /// <summary>
        /// Applies the tweened values for the current time of the transition
        /// </summary>
        public abstract void UpdateStateTransition(float timeStarted, float timeLength, UITransitionTypeId transitionType);

        public virtual string GetComponentMenuName()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Applies the layer alpha of the UIAppearence above to the owner's own colour
        /// </summary>
        public virtual void OnApplyLayerAlphaToSelf()
        {
        }
    }
}
