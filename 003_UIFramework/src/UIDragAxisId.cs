/*
 * Axes along which dragging is allowed: both, or only X or Y.
 */
namespace UIFramework
{
    [System.Serializable]
    public enum UIDragAxisId
    {
        Both,
        X,
        Y
    }
}
