/*
 * Unity object state variable; the constructor sets the default, which is applied only when
 * SetDefault runs.
 */
using System;
using UnityEngine;

namespace UIFramework
{
	[Serializable]
	public class UIStateObject
		: UIStateVariable<UnityEngine.Object>
	{
        public UIStateObject()
		{
		}

		public UIStateObject( UnityEngine.Object defaultValue )
		{
			_defaultValue = defaultValue;
		}
	}
}
