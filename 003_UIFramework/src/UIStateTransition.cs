/*
 * Serializable description of a transition between two states identified by uint ids, holding its
 * length, delay and easing style as state variables. Each variable is created lazily by its
 * property with a default: 0.2 for length, 0 for delay and SineEaseOut for style.
 */
using System;
using UnityEngine;

namespace UIFramework {
  [Serializable]
  public class UIStateTransition {
    [SerializeField]
    public UITransitionManager ManagedBy;
    [SerializeField]
    public uint From;
    [SerializeField]
    public uint To;
    [SerializeField]
    protected UIStateFloat _Length;
    [SerializeField]
    protected UIStateFloat _Delay;
    [SerializeField]
    protected UIStateEnumeration _TransitionStyle;

    public UIStateFloat Length {
      get {
        if (_Length == null) {
          _Length = CreateVariable<UIStateFloat>();
          _Length.ChangeDefaultValue(0.2f);
        }

        return _Length;
      }
    }

    public UIStateFloat Delay {
      get {
        if (_Delay == null) {
          _Delay = CreateVariable<UIStateFloat>();
          _Delay.ChangeDefaultValue(0.0f);
        }

        return _Delay;
      }
    }

    public UIStateEnumeration TransitionStyle {
      get {
        if (_TransitionStyle == null) {
          _TransitionStyle = CreateVariable<UIStateEnumeration>();
          _TransitionStyle.SetDefaultEnum(typeof(UITransitionTypeId), UITransitionTypeId.SineEaseOut);
          _TransitionStyle.SetDefault();
        }
        return _TransitionStyle;
      }
    }
    

    /// <summary>
    /// Reading each property creates any variable that is still null.
    /// </summary>
    public void CreateStateVariables() {
      // this will do our initializations
      _Length = Length;
      _TransitionStyle = TransitionStyle;
      _Delay = Delay;
    }

    /// <summary>
    /// New variables take the current ManagedBy, so it must be assigned before any property is
    /// first read.
    /// </summary>
    protected T CreateVariable<T>() where T : UIStateVariableBase {
      var r = Activator.CreateInstance<T>();
      r.ManagedBy = ManagedBy;

      return r;
    }
  }
}
