/*
 * Horizontal text alignment: left, middle, or right.
 */
using System;
using UnityEngine;

namespace UIFramework
{
	[Serializable]
	public enum UITextHorizontalAlignmentId
	{
		Left,
		Middle,
		Right
	}
}
