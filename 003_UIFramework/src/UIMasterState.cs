using System;

namespace UIFramework
{
    [Serializable]
    public class UIMasterState
    {
        /// <summary>
        /// The name of this state
        /// </summary>
        public string StateName;
        /// <summary>
        /// The unique variable id of the default state
        /// </summary>
        public uint UniqueId;
        /// <summary>
        /// Is it the default?
        /// </summary>
        public bool IsDefault;



        /// <summary>
        /// The given counter value becomes UniqueId. IsDefault starts false.
        /// </summary>
        public UIMasterState(string name, uint refCount)
        {
            StateName = name;
            UniqueId = refCount;
        }
    }
}
