/*
 * Material effects for a control: none, a custom material, or grayscale.
 */
namespace UIFramework
{
	public enum UIMaterialEffectId
	{
		None,
		Custom,
		Grayscale		
	}
}
