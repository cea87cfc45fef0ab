/*
 * Vector3 state variable; the constructor stores a default that SetDefault later applies.
 */
using System;
using UnityEngine;

namespace UIFramework
{
	[Serializable]
	public class UIStateVector3
		: UIStateVariable<Vector3>
	{
		public UIStateVector3()
		{
		}

		public UIStateVector3( Vector3 defaultValue )
		{
			_defaultValue = defaultValue;
		}
	}
}
