/*
 * Declares a worksheet contract: named-column lookup, whole-sheet data as a two-dimensional string
 * array, the first row, and methods to add columns and rows or rename a row within a column.
 */
namespace Garteno.FleetData.Workbook
{
    internal interface IWorksheet
    {
        IColumn Column(string columnName);

        string[,] GetData();

        IRow FirstRow { get; }

        string Name { get; }

        void UpdateColumn(string columnName, string rowName, string newRowName);

        void AddColumn(string columnName);

        IRow AddRow(string columnName, string rowName);

        string[] GetColumnData(string columnName);
    }
}
