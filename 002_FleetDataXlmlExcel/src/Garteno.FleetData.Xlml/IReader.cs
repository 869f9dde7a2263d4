/*
 * Declares spreadsheet operations addressed by file name; every method takes a file name and a
 * worksheet name, except GetWorksheets, which takes only the file, so callers hold no workbook
 * object between calls.
 */
using System.Collections.Generic;

namespace Garteno.FleetData.Xlml
{
    public interface IReader
    {
        IEnumerable<string> GetWorksheets(string fileName);

        string[,] GetData(string fileName, string worksheetName);

        /// <summary>
        /// The parameter is spelled coulmnName, so callers using named arguments must use that
        /// exact spelling.
        /// </summary>
        string[] GetColumnData(string fileName, string worksheetName, string coulmnName);

        string[] GetHeaders(string filename, string worksheetName);

        IRecord GetRecord(string filename, string worksheetName, string columnName, string serialNumber);

        void InsertIntoExistingRow(string filename, string worksheetName, string columnName, string serialNumber);

        void AddColumn(string filename, string worksheetName, string columnName);

        void AddRow(string filename, string worksheetName, string columnName, string rowName);
    }
}
