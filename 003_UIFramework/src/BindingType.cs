namespace UIFramework
{
    /// <summary>
    /// The binding of a variable whose value is stored in the variable itself
    /// </summary>
    public static class BindingType
    {
        public const UIDataBindId Stored = UIDataBindId.None;
    }
}
