/*
 * String state variable whose constructor sets the default that SetDefault applies.
 */
using System;

namespace UIFramework
{
	[Serializable]
	public class UIStateString
		: UIStateVariable<string>
	{
		public UIStateString()
		{
		}

		public UIStateString( string defaultValue )
		{
			_defaultValue = defaultValue;
		}
	}
}
