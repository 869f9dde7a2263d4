/*
 * Implements the reader interface over SpreadsheetML files, opening the file afresh on every call.
 * Read-only calls load through XlmlWorkbook.Read, which closes the file once it is parsed. Calls
 * that change the sheet open it with ExclusiveReadWrite inside a using block, so the lock is held
 * from load through Save and released on Dispose. An unknown worksheet name throws
 * KeyNotFoundException from the dictionary lookup.
 */
using System.Collections.Generic;
using Garteno.FleetData.Workbook;
namespace Garteno.FleetData.Xlml
{
    public class XlmlReader : IReader
    {
        public IEnumerable<string> GetWorksheets(string filename)
        {
            return XlmlWorkbook.Read(filename).Worksheets.Keys;
        }
        public string[,] GetData(string filename, string worksheetName)
        {
            return XlmlWorkbook.Read(filename).Worksheets[worksheetName].GetData();
        }
        public string[] GetHeaders(string filename, string worksheetName)
        {
            var row = XlmlWorkbook.Read(filename).Worksheets[worksheetName].FirstRow;
            if (row == null)
            {
                return new string[0];
            }
            return row.ToValueArray();
        }
        /// <summary>
        /// Finds the first row whose cell under columnName equals serialNumber and returns that
        /// row's header-to-value map. The returned Record reports columnName, not the serial
        /// number, as SerialNumberColumn.
        /// </summary>
        public IRecord GetRecord(string filename, string worksheetName, string columnName, string serialNumber)
        {
            IWorksheet worksheet = XlmlWorkbook.Read(filename).Worksheets[worksheetName];
            if (worksheet.FirstRow == null)
            {
                return new Record(columnName,new Dictionary<string,string>());
            }
            else
            {
                return new Record(columnName, worksheet.Column(columnName).Row(serialNumber).Values);
            }
        }
        public void AddColumn(string filename, string worksheetName, string columnName)
        {
            using (XlmlWorkbook workbook = XlmlWorkbook.ExclusiveReadWrite(filename))
            {
                workbook.Worksheets[worksheetName].AddColumn(columnName);
                workbook.Save();
            }
        }
        public void AddRow(string filename, string worksheetName, string columnName, string rowName)
        {
            using (XlmlWorkbook workbook = XlmlWorkbook.ExclusiveReadWrite(filename))
            {
                workbook.Worksheets[worksheetName].AddRow(columnName, rowName);
                workbook.Save();
            }
        }
        /// <summary>
        /// Passing an empty rowName makes UpdateColumn write serialNumber into the first row that
        /// has no value in that column, or append a new row if no row qualifies.
        /// </summary>
        public void InsertIntoExistingRow(string filename, string worksheetName, string columnName, string serialNumber)
        {
            using (XlmlWorkbook workbook = XlmlWorkbook.ExclusiveReadWrite(filename))
            {
                workbook.Worksheets[worksheetName].UpdateColumn(columnName, "", serialNumber);
                workbook.Save();
            }
        }
        public string[] GetColumnData(string fileName, string worksheetName, string columnName)
        {
            return XlmlWorkbook.Read(fileName).Worksheets[worksheetName].GetColumnData(columnName);
        }
    }
}
