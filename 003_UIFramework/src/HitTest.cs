/*
 * Hit-test options: whether a hit blocks controls behind, and whether a control is tested alone or
 * with its children.
 */
namespace UIFramework
{	
	public enum UIHitTestBlockBehinId
    {
		BlockBehind,
		DoNotBlock
	}

	public enum UIHitTestType
	{
		No,
		Yes,
		YesIncludingChildren
	}
}
