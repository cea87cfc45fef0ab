/*
 * Mask kinds for a control: none, a rectangle, or an image.
 */
namespace UIFramework
{
	[System.Serializable]
    public enum UIMaskType
    {
        None,
        Rectangle,
        Image
    }
}
