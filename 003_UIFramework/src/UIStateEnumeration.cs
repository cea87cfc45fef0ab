/*
 * Holds a state variable whose value may be a member of any enum type, keeping the enum's
 * assembly-qualified type name and member names as strings. SetDefaultEnum fills those strings and
 * the live value together. Before serialization, the current member's name is copied into
 * EnumValue. After deserialization, the type is resolved again from its name and EnumValue is
 * parsed, with a fallback to the default member name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UIFramework
{
	[Serializable]
	public class UIStateEnumeration
		: UIStateVariable<Enum>
		, ISerializationCallbackReceiver
	{
		/// <summary>
		/// Assembly-qualified name of the enum type, resolved with Type.GetType after loading.
		/// </summary>
		[SerializeField] private string _DefaultType;
		[SerializeField] private string _DefaultValue;
		/// <summary>
		/// Name of the current member, refreshed by OnBeforeSerialize and parsed back by
		/// OnAfterDeserialize.
		/// </summary>
		[SerializeField] private string EnumValue;

	    public void SetDefaultEnum( Type type, Enum value )
		{
			// The type is read from the value itself, so the value must not be null.
			_DefaultType = value.GetType().AssemblyQualifiedName;
			_DefaultValue = value.ToString();
			EnumValue = _DefaultValue;
			_defaultValue = value;
			_value = value;
		}

		public override Type GetValueType()
		{
			return _value.GetType();
		}

	    public void OnAfterDeserialize()
		{		   
			Type type = Type.GetType( _DefaultType );

			if ( type == null )
			{
				Debug.LogWarning( "Enumeration type: " + _DefaultType + " no longer exists, you must set a new default type" );
			}
			else if ( !string.IsNullOrEmpty( EnumValue ) && Enum.IsDefined( type, EnumValue ) )			
				_value = Enum.Parse( type, EnumValue, true ) as Enum;			
			else
			{
				// Fallback for a stored name that is empty or no longer a member, for example
				// after an enum member is renamed; the default member name is parsed instead.
				Debug.LogWarning( "Failed to create enumeration with with value: " + EnumValue.ToString() + ", enumeration decleration may have changed" );
				_value = Enum.Parse( type, _DefaultValue, true ) as Enum;
			}

		    if ( _value == null )
		    {
		        Debug.Log( "NULL @ OnAfterDeserialize @ UIStateEnumeration");
		    }
		}

		public void OnBeforeSerialize()
		{
			if ( string.IsNullOrEmpty( _DefaultType ) )
			    Debug.LogWarning( "Enumeration does not have a default type, errors will occur" );
		
			if ( string.IsNullOrEmpty( _DefaultValue ) )
			    Debug.LogWarning( "Enumeration does not have a default value, errors will occur" );
		    // Only a non-null value updates EnumValue; otherwise the previously stored name is
		    // kept.
		    if ( _value != null )
		        EnumValue = _value.ToString();
		    else
		    {
		        Debug.Log( "NULL @ OnBeforeSerialize @ UIStateEnumeration" );
		    }
		}
	}
}
