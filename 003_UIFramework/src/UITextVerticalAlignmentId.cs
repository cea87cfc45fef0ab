/*
 * Vertical text alignment: top, middle, or bottom.
 */
using System;
using UnityEngine;

namespace UIFramework
{
	[Serializable]
	public enum UITextVerticalAlignmentId
	{
		Top,
		Middle,
		Bottom
	}
}
