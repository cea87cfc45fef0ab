/*
 * Float state variable; the constructor stores a default that SetDefault later applies.
 */
using System;

namespace UIFramework
{
	[Serializable]
	public class UIStateFloat
		: UIStateVariable<float>
	{
		public UIStateFloat()
		{
		}

		public UIStateFloat( float defaultValue )
		{
			_defaultValue = defaultValue;
		}
	}
}
