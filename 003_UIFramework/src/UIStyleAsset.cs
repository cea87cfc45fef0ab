using UnityEngine;

namespace UIFramework
{
    /// <summary>
    /// A shared style value that state variables can be bound to
    /// </summary>
    public abstract class UIStyleAsset : ScriptableObject
    {
    }

    public abstract class UIBaseStyleAsset<T> : UIStyleAsset
    {
        public abstract T GetActiveValueAsT();
    }
}
