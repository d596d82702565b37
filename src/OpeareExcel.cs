namespace CoreClassLibrary
{
    /// <summary>
    /// Excel 操作類別的共同基底(ExcelToExport 與 ExcelToInsert 繼承)
    /// </summary>
    public class OpeareExcel
    {
    }
}
