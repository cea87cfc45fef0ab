/*
 * Lets a control expose a settable record of the Transform it last had as its parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIFramework
{	
	public interface IPrimaryControl
	{
		Transform LastParent { get; set; }
	}	
}
