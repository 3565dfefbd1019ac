namespace ToolControlSystem.Enums
{
    /// <summary>
    /// How a pocket signature was trained.
    /// </summary>
    public enum PocketTrainingTypes
    {
        FactoryDefault,
        FullSignature,
        IncrementalTeachIn,
    }
}
