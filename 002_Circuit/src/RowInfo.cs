namespace Circuit
{
    /// <summary>
    /// Per-row data for the circuit matrix; rows start as Normal with all change flags cleared.
    /// </summary>
    public class RowInfo
    {
        public int nodeEq = 0, mapCol = 0, mapRow = 0;
        public RowType type = RowType.Normal;
        public double value;
        public bool rsChanges = false, lsChanges = false, dropRow = false;
    }
}
