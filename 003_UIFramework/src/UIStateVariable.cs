/*
 * Defines state variables that either hold their own value or read it through a binding chosen by
 * UIDataBindId. The Value getter and setter dispatch on that binding. When unbound they use the
 * local field. A Variable binding resolves another variable by unique id through a state owner, a
 * Script binding resolves one by name inside a MonoBehaviour, and a Resource binding reads a style
 * asset and ignores writes. Resolved targets are cached in non-serialized fields, so they are
 * looked up again lazily after loading. Each binding method sets the other binding data to null
 * and raises OnValueModified.
 */
using System;
using UnityEngine;

namespace UIFramework
{
	/// <summary>
	/// Parameterless callback raised after a binding changes or a write changes a value.
	/// </summary>
	public delegate void OnModifiedValue();

	[Serializable]
	public class VariableBindingData
	{
		public UIBaseStateOwner StateOwner;
		public uint VariableUniqueId;

		/// <summary>
		/// Not serialized, so it is null after loading; Value refills it through
		/// StateOwner.FindVariableId using VariableUniqueId.
		/// </summary>
		[NonSerialized]
		public UIStateVariableBase cachedPointer;
	}

	[Serializable]
	public class ScriptBindingData
	{
		public GameObject BoundGameObject;
		public MonoBehaviour BoundScript;
		public string VariableName;

		/// <summary>
		/// Not serialized; Value refills it from BoundScript and VariableName through
		/// UIHelpers.GetVariableInScript.
		/// </summary>
		[NonSerialized]
		public UIStateVariableBase cachedPointer;
	}

	[Serializable]
	public abstract class UIStateVariableBase
		: IHideableComponent
	{												
	    [SerializeField] public MonoBehaviour ManagedBy;
        /// <summary>
        /// Id copied into VariableBindingData when another variable binds to this one, and used
        /// later to find this variable again.
        /// </summary>
        [SerializeField] public uint UniqueVariableId;		
		
		[SerializeField] protected UIDataBindId _binding;
		[SerializeField] protected VariableBindingData _boundObject;
		[SerializeField] protected ScriptBindingData _scriptBoundObject;
		[SerializeField] protected UIStyleAsset _boundResource;		

		public UIDataBindId Binding	{	get { return _binding; } }
		public VariableBindingData BoundObject { get { return _boundObject; } }
		public ScriptBindingData ScriptBoundObject { get { return _scriptBoundObject; } }

		public UIStyleAsset BoundResource	{ get { return _boundResource; } }

		/// <summary>
		/// Raised by each binding method and by Value writes that change a value; SetValueOnly
		/// never raises it.
		/// </summary>
		public OnModifiedValue OnValueModified;
		
		public abstract void SetDefault();
        public abstract Type GetValueType();

		public bool IsBoundToState( MonoBehaviour state )
		{
			return false;
		}

		public void BindToScript()
		{
			_binding = UIDataBindId.Script;
			// Starts empty, so until BoundGameObject and BoundScript are set, reads fall back to
			// the local value and writes are dropped.
			_scriptBoundObject = new ScriptBindingData();
			_boundResource = null;
			_boundObject = null;

			if ( OnValueModified != null )
				OnValueModified();
		}

		/// <summary>
		/// Afterwards reads come from the asset's active value, and writes through Value or
		/// SetValueOnly are ignored.
		/// </summary>
		public void Bind( UIStyleAsset resource )
		{
			_binding = UIDataBindId.Resource;
			_boundResource = resource;
			_boundObject = null;
			_scriptBoundObject = null;

			if ( OnValueModified != null )
				OnValueModified();
		}

		public void Bind( UIStateVariableBase variable, UIBaseStateOwner stateOwner )
		{
			_binding = UIDataBindId.Variable;
			// The target is stored as the cache at once, so the first read skips the lookup; the
			// owner and id let the target be found again after loading.
			_boundObject = new VariableBindingData()
			               	{
			               		StateOwner = stateOwner,
			               		VariableUniqueId = variable.UniqueVariableId,
			               		cachedPointer = variable
							};
			_boundResource = null;
            _scriptBoundObject = null;

			if ( OnValueModified != null )
				OnValueModified();
		}

		/// <summary>
		/// Afterwards Value reads and writes the local field again.
		/// </summary>
		public void ClearBinding()
		{
			_binding = UIDataBindId.None;
			_boundObject = null;
			_boundResource = null;
            _scriptBoundObject = null;

			if ( OnValueModified != null )
				OnValueModified();
		}
	}

	[Serializable]
	public abstract class UIStateVariable<T>
		: UIStateVariableBase
	{
		/// <summary>
		/// Value restored by SetDefault; the constructors of derived types set only this field.
		/// </summary>
		[SerializeField] protected T _defaultValue;	
		/// <summary>
		/// Local value, used when unbound and as the fallback whenever a binding cannot be
		/// resolved.
		/// </summary>
		[SerializeField] protected T _value;

		public T Value
		{
			get			
			{
				// Reads follow the binding, and a bound target may itself be bound, so one read
				// can pass through a chain of variables.
				switch ( _binding )
				{

					case UIDataBindId.None:
						{						
							return _value;
						}

					case UIDataBindId.Variable:
						{
							// Missing binding data switches this variable to unbound, which raises
							// OnValueModified, and the local value is returned.
							if ( _boundObject == null )
							{
								Debug.Log( "Variable binding is null, setting to null and clearing binding" );
								ClearBinding();
								return _value;
							}

							if ( _boundObject.cachedPointer == null )
								_boundObject.cachedPointer = _boundObject.StateOwner.FindVariableId( _boundObject.VariableUniqueId );

							if ( _boundObject.cachedPointer == null )
							{
								Debug.Log( "Failed to cache pointer for variable, either variable doesnt exist or there is a bug" );
								return _value;
							}

							// The target must be a UIStateVariable of the same T; any other type
							// makes this cast throw.
							return ((UIStateVariable<T>)_boundObject.cachedPointer).Value;
						}

                    case UIDataBindId.Script:
						{
                            // An incomplete script binding falls back silently to the local value
                            // and leaves the binding in place.
                            if ( _scriptBoundObject == null ||
                                 _scriptBoundObject.BoundGameObject == null ||
                                 _scriptBoundObject.BoundScript == null )
                             {
                                 return _value;
                             }

                            if ( _scriptBoundObject.cachedPointer == null )
                                _scriptBoundObject.cachedPointer = UIHelpers.GetVariableInScript( _scriptBoundObject.BoundScript, _scriptBoundObject.VariableName );

                            if ( _scriptBoundObject.cachedPointer == null )
                                return _value;                            

							return ((UIStateVariable<T>) _scriptBoundObject.cachedPointer).Value;
						}

					case UIDataBindId.Resource:
						{
							if ( _boundResource == null )
							{
								Debug.Log( "Resource binding is null, setting to null and clearing binding" );
								ClearBinding();
								return _value;
							}

							// The asset must be a UIBaseStyleAsset of the same T for this cast to
							// succeed.
							return ((UIBaseStyleAsset<T>)_boundResource).GetActiveValueAsT();
						}

					default:
						// Reached only by a binding id that has no case above.
						throw new Exception( "Should not never get here, add a case statemenet" );
				}
			}

			set			
			{
				switch ( _binding )
				{
					case UIDataBindId.None :
						{
							// Skipping equal values keeps OnValueModified from firing when nothing
							// changed; IsEqualTo compares against the current Value.
							if ( IsEqualTo( ref value ) )
								return;

							_value = value;

							if ( OnValueModified != null )
								OnValueModified();

							break;
						}

                    case UIDataBindId.Script:
						{
                            if ( _scriptBoundObject == null ||
                                 _scriptBoundObject.BoundGameObject == null ||
                                 _scriptBoundObject.BoundScript == null )
							{
                               return;
							}


							if ( _scriptBoundObject.cachedPointer == null )
                                _scriptBoundObject.cachedPointer = UIHelpers.GetVariableInScript( _scriptBoundObject.BoundScript, _scriptBoundObject.VariableName );
							
                            if ( _scriptBoundObject.cachedPointer == null )
							{
								return;
							}

							// Equality is checked against the target, so an unchanged write
							// returns before either variable raises its event.
							if ( ((UIStateVariable<T>)_scriptBoundObject.cachedPointer).IsEqualTo( ref value ) )
								return;


                            ((UIStateVariable<T>)_scriptBoundObject.cachedPointer).Value = value;

							if ( OnValueModified != null )
								OnValueModified();

							break;
						}

					case UIDataBindId.Variable:
						{
							// Missing binding data clears the binding, and the written value is
							// dropped.
							if ( _boundObject == null )
							{
								Debug.Log( "clearning binding from variable" );
								ClearBinding();
								return;
							}

							if ( _boundObject.cachedPointer == null )
								_boundObject.cachedPointer = _boundObject.StateOwner.FindVariableId( _boundObject.VariableUniqueId );

							if ( _boundObject.cachedPointer == null )
							{
								Debug.Log( "Failed to cache pointer for variable, either variable doesnt exist or there is a bug" );
								return;
							}


							// Only a changed value is written to the target and reported through
							// this variable's event.
							if ( !((UIStateVariable<T>)_boundObject.cachedPointer).IsEqualTo( ref value ) )
							{
								((UIStateVariable<T>)_boundObject.cachedPointer).Value = value;

								if ( OnValueModified != null )
									OnValueModified();
							}

							break;
						}

					// Resource bindings are read-only here, so writes are dropped.
					case UIDataBindId.Resource:
						{
							break;
						}
				}
			}
		}

		/// <summary>
		/// Also clears any binding, because SetDefault does.
		/// </summary>
		public void ChangeDefaultValue( T newValue )
		{
			_defaultValue = newValue;
			SetDefault();
		}

		/// <summary>
		///    Sets the variable back to default.
		/// </summary>
		public override void SetDefault()
		{
			// The binding is cleared first so that the write below lands in the local field
			// instead of a bound target.
			ClearBinding();
			Value = _defaultValue;
		}

		/// <summary>
		/// Compares with the current Value, which follows any binding, not with the local field.
		/// For example, when Value is null only a null compareValue gives true; otherwise Equals
		/// decides.
		/// </summary>
		public bool IsEqualTo( ref T compareValue )
		{
			if ( Value == null )
				return compareValue == null;

			return Value.Equals( compareValue );
		}

		public override Type GetValueType()
		{
			return typeof( T );
		}

		/// <summary>
		/// Same as assigning Value, including the equality check and the event, in method form.
		/// </summary>
		public void SetValue( T newValue )
		{
			Value = newValue;
		}

		/// <summary>
		/// Writes without comparing and without raising OnValueModified, here or in bound targets,
		/// since bound writes go on to the targets' own SetValueOnly.
		/// </summary>
		public void SetValueOnly( T newValue )
		{
			switch ( _binding )
			{
				case UIDataBindId.None:
					{						
						_value = newValue;												
						break;
					}

                case UIDataBindId.Script:
					{
                        if ( _scriptBoundObject == null ||
                             _scriptBoundObject.BoundGameObject == null ||
                             _scriptBoundObject.BoundScript == null )
						{
                            return;
						}
							
						if ( _scriptBoundObject.cachedPointer == null )
                            _scriptBoundObject.cachedPointer = UIHelpers.GetVariableInScript( _scriptBoundObject.BoundScript, _scriptBoundObject.VariableName );

                        if ( _scriptBoundObject.cachedPointer == null )
                            return;
							
						((UIStateVariable<T>)_scriptBoundObject.cachedPointer).SetValueOnly( newValue );
						break;
					}

				case UIDataBindId.Variable:
					{
						if ( _boundObject == null )
						{
							Debug.Log( "clearning binding from variable" );
							ClearBinding();
							return;
						}

						if ( _boundObject.cachedPointer == null )
							_boundObject.cachedPointer = _boundObject.StateOwner.FindVariableId( _boundObject.VariableUniqueId );
						
						if ( _boundObject.cachedPointer == null )
						{
							Debug.Log( "Failed to cache pointer for variable, either variable doesnt exist or there is a bug" );
							return;
						}


						((UIStateVariable<T>)_boundObject.cachedPointer).SetValueOnly( newValue );

						break;
					}

				// Resource bindings drop the write here as well.
				case UIDataBindId.Resource:
					{
						break;
					}
			}
		}
	}
}
