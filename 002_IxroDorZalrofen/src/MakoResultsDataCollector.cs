namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Results gathered over a run; the intra-op step manager only imports it (no member is used yet).
    /// </summary>
    public static class MakoResultsDataCollector
    {
    }
}
