namespace Circuit
{
    /// <summary>
    /// Per-row data for the circuit matrix; rows start as Normal with all change flags cleared.
    /// </summary>
    public class RowInfo
    {
        public int nodeEq = 0, mapCol = 0, mapRow = 0;
        public RowInfoType type = RowInfoType.Normal;
        public double value;
        public bool rsChanges = false, lsChanges = false, dropRow = false;
    }

    /// <summary>
    /// What a matrix row stands for: a node's voltage or a voltage source's current.
    /// </summary>
    public enum RowInfoType
    {
        Normal,
        VOLTAGE,
        VSRC
    }
}
