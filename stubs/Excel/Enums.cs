// Stand-in for Microsoft Excel: the enumerations of the Excel object model that ExcelToExport uses.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlDirection
    {
        xlDown = -4121
    }

    /// <summary>
    /// Excel's XlFileFormat has many more members; this stub declares only xlCSV.
    /// </summary>
    public enum XlFileFormat
    {
        xlCSV = 6
    }

    public enum XlHAlign
    {
        xlHAlignCenter = -4108
    }

    public enum XlVAlign
    {
        xlVAlignCenter = -4108
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlExclusive = 3
    }

    public enum XlSaveConflictResolution
    {
        xlLocalSessionChanges = 2
    }

    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetHidden = 0
    }
}

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}
