/*
 * Vector2 state variable; the constructor stores a default that SetDefault later applies.
 */
using System;
using UnityEngine;

namespace UIFramework
{
	[Serializable]
	public class UIStateVector2
		: UIStateVariable<Vector2>
	{
		public UIStateVector2()
		{			
		}

		public UIStateVector2( Vector2 defaultValue )
		{
			_defaultValue = defaultValue;
		}
	}
}
