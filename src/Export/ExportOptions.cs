namespace TACViewerLibrary.Export
{
    /// <summary>
    /// Which content is written for each exported row
    /// </summary>
    public enum ExportColumnOption { ColumnsOnly, SampleSignalsOnly, BothColumnsAndSignals }

    /// <summary>
    /// Which rows are exported
    /// </summary>
    public enum ExportRowOption { CurrentRows, SelectionOnly, AllRows }
}
