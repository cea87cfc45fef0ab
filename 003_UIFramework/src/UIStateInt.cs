/*
 * Int state variable; the constructor sets only the default, not the value.
 */
using System;

namespace UIFramework
{
	[Serializable]
	public class UIStateInt
		: UIStateVariable<int>
	{
		public UIStateInt()
		{
		}

		public UIStateInt( int defaultValue )
		{
			_defaultValue = defaultValue;
		}
	}
}
