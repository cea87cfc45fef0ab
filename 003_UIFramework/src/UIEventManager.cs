using UnityEngine;
using UnityEngine.Events;

namespace UIFramework
{
    public class UIEventArgs
    {
        public static readonly UIEventArgs None = new UIEventArgs();
    }

    /// <summary>
    /// A kind of event on a control; its actions run when the event manager raises that kind
    /// </summary>
    public class UIEventBaseTrigger : MonoBehaviour
    {
        [SerializeField] public UnityEvent Actions = new UnityEvent();
    }

    public class UIEventTriggerTransitionStarted : UIEventBaseTrigger
    {
    }

    public class UIEventTriggerTransitionCompleted : UIEventBaseTrigger
    {
    }

    public class UIEventTriggerControlDeselected : UIEventBaseTrigger
    {
    }

    public class UIEventBaseAction : MonoBehaviour
    {
    }

    [DisallowMultipleComponent]
    public class UIEventManager : MonoBehaviour
    {
        /// <summary>
        /// Runs the actions of every trigger of that kind on the object
        /// </summary>
        public void RaiseActions<T>(UIEventArgs args) where T : UIEventBaseTrigger
        {
            foreach (T trigger in GetComponents<T>())
            {
                trigger.Actions.Invoke();
            }
        }
    }
}
