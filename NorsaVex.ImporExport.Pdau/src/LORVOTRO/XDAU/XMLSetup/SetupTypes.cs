namespace LORVOTRO.XDAU.XMLSetup
{
    /// <summary>
    /// Marks a setup field as plain documentation or as a value that configures the unit.
    /// </summary>
    public enum InfoType
    {
        Documentation,
        Config
    }

    /// <summary>
    /// Frequency mode of an output; Undef when the setup does not state one.
    /// </summary>
    public enum FrequencyMode
    {
        Undef
    }
}
