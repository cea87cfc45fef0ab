/*
 * A state variable holding a Color, with an optional default value.
 */
using System;
using UnityEngine;

namespace UIFramework
{
	[Serializable]
	public class UIStateColor
		: UIStateVariable<Color>
	{
		public UIStateColor()
		{
		}

		public UIStateColor( Color defaultValue )
		{
			_defaultValue = defaultValue;
		}
	}
}
