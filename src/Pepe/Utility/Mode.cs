namespace Pepe.Utility
{
    /// <summary>
    /// Post Processor Modes
    /// </summary>
    public enum Mode
    {
        LowFrequency,
        BaselineOnly
    }
}
