/*
 * A state variable holding a bool, with an optional default.
 */
using System;

namespace UIFramework
{
	[Serializable]
	public class UIStateBool
		: UIStateVariable<bool>
	{
		public UIStateBool()
		{
		}

		public UIStateBool( bool defaultValue )
		{
			_defaultValue = defaultValue;
		}
	}
}
