namespace LORVOTRO.XDAU.UI
{
    /// <summary>
    /// Marks the channels that stand for a physical input of the unit.
    /// </summary>
    public interface IPhysicalChannel
    {
    }
}
