using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIFramework
{
    /// <summary>
    /// Base for every state. Each subclass keeps its variables in serialized fields that are
    /// created lazily by its properties. The combined list is not serialized, so it is rebuilt on
    /// the first GetAllMyVariables call after loading.
    /// </summary>
    [Serializable]
    public abstract class UIBaseState
    {
        /// <summary>
        /// The UIStateOwner that holds and manages this state
        /// </summary>
        [SerializeField] public UIBaseStateOwner StateOwner;

        /// <summary>
        /// The name of this state
        /// </summary>
        [SerializeField] public string StateName;
        /// <summary>
        /// If this is the current state that's currently active in the Owning UIObject
        /// </summary>
        [SerializeField] public bool IsActive;

        /// <summary>
        /// All of the UIStateVariables in this state
        /// </summary>
        [NonSerialized] protected List<UIStateVariableBase> _allMyVariables = null;

        /// <summary>
        /// Applies all of the variables in this state to the UIObject
        /// </summary>
        public abstract void ApplyState();

        /// <summary>
        /// Binds the provided state's variables to the specified state's variables
        /// </summary>
        /// <param name="newState"></param>
        public abstract void BindIncomingStateToSelf(UIBaseState newState);

        /// <summary>
        /// Gets all of the state variables in this state
        /// </summary>
        /// <returns></returns>
        public abstract List<UIStateVariableBase> GetAllMyVariables();

        /// <summary>
        /// Used to subscribe to the variable changed events for any relevant variables
        /// </summary>
        public abstract void SubscribeEvents();

        /// <summary>
        /// Resets the state to all default values
        /// </summary>
        private void Reset()
        {
            // Defaults come only from the lazy property getters, so building the variable list is
            // all the reset does.
            CreateStateVariables();
        }

        /// <summary>
        /// Creates all of the state variables
        /// </summary>
        public void CreateStateVariables()
        {
            // Called for its side effect: building the list reads every property, which creates
            // any missing variable and gives it an id.
            GetAllMyVariables();
        }

        /// <summary>
        /// Finds the variable with the specified id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public UIStateVariableBase FindVariableId(uint id)
        {
            List<UIStateVariableBase> myVariables = GetAllMyVariables();
            for (int i = 0; i < myVariables.Count; ++i)
            {
                if (myVariables[i].UniqueVariableId == id)
                {
                    return myVariables[i];
                }
            }

            // Null when no variable in this state has that id.
            return null;
        }

        /// <summary>
        /// Unsubscribe from all events
        /// </summary>
        public void UnsubscribeEvents()
        {
            List<UIStateVariableBase> myVariables = GetAllMyVariables();
            for (int i = 0; i < myVariables.Count; ++i)
            {
                // Assigning null drops every handler on the variable, not only the ones this state
                // added.
                myVariables[i].OnValueModified = null;
            }
        }

        /// <summary>
        /// Create a variable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        protected T CreateVariable<T>() where T : UIStateVariableBase
        {
            // T needs a public parameterless constructor, and StateOwner must be set before this
            // runs.
            T variable = Activator.CreateInstance<T>();
            variable.ManagedBy = StateOwner;
            // Post-increment, so with the counter at 5 the variable gets id 5 and the counter
            // moves to 6. Ids therefore follow the order in which variables are first created.
            variable.UniqueVariableId = StateOwner.VariableRefCounter++;
            return variable;
        }
    }
}
