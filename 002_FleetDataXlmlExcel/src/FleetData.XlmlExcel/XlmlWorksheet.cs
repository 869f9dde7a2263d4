/*
 * Edits one Worksheet element of a SpreadsheetML document in memory. The first Row of its Table is
 * the header row. FirstRowNode creates it on demand, and a lazily built XlmlColumnSet over it
 * turns header text into 1-based column numbers for Column, UpdateColumn and GetColumnData.
 * AddColumn and AddRow append cells and rows directly to the XML and bump the Table's
 * ExpandedColumnCount and ExpandedRowCount attributes when those are present. Nothing reaches disk
 * until the owning workbook saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Garteno.FleetData.Workbook;
namespace Garteno.FleetData.Xlml
{

    internal class XlmlWorksheet : IWorksheet
    {
        /// <summary>
        /// Sentinel meaning the Table has no parseable ExpandedColumnCount; the increment helpers
        /// then leave the count alone.
        /// </summary>
        private const long NO_COLUMN_COUNT = long.MinValue;
        private const long NO_ROW_COUNT = long.MinValue;

        private XElement _worksheetElement;

        internal void IncrementColumnCount()
        {
            if (ColumnCount == NO_COLUMN_COUNT)
            {
                return;
            }
            ColumnCount += 1;
        }
        internal void IncrementRowCount()
        {
            if (RowCount == NO_ROW_COUNT)
            {
                return;
            }
            RowCount += 1;
        }
        /// <summary>
        /// The getter returns the sentinel when the attribute is absent or not a number. The setter
        /// writes only over an existing attribute and never creates one. Both throw
        /// NullReferenceException if the sheet has no Table.
        /// </summary>
        protected long ColumnCount
        {
            get
            {
                XAttribute countNode = this.WorksheetElement.Element(XlmlWorkbook.Namespace + "Table").Attribute(XlmlWorkbook.Namespace + "ExpandedColumnCount");
                long count;
                if (countNode != null && long.TryParse(countNode.Value, out count))
                {
                    return count;
                }
                return NO_COLUMN_COUNT;
            }
            set
            {
                XAttribute countNode = this.WorksheetElement.Element(XlmlWorkbook.Namespace + "Table").Attribute(XlmlWorkbook.Namespace + "ExpandedColumnCount");
                if (countNode != null)
                {
                    countNode.SetValue(value);
                }
            }
        }
        protected long RowCount
        {
            get
            {
                XAttribute countNode = this.WorksheetElement.Element(XlmlWorkbook.Namespace + "Table").Attribute(XlmlWorkbook.Namespace + "ExpandedRowCount");
                long count;
                if (countNode != null && long.TryParse(countNode.Value, out count))
                {
                    return count;
                }
                return NO_ROW_COUNT;
            }
            set
            {
                XAttribute countNode = this.WorksheetElement.Element(XlmlWorkbook.Namespace + "Table").Attribute(XlmlWorkbook.Namespace + "ExpandedRowCount");
                if (countNode != null)
                {
                    countNode.SetValue(value);
                }
            }
        }

        private IColumnSet _columnSet = null;
        /// <summary>
        /// Column set over the header row, built once and reused for the life of this object;
        /// AddColumn writes the XML directly and does not reset it.
        /// </summary>
        internal IColumnSet ColumnSet
        {
            get
            {
                if (_columnSet == null)
                {
                    this._columnSet = new XlmlColumnSet(this.Document, this.FirstRowNode);
                }
                return this._columnSet;
            }
            set { this._columnSet = value; }
        }

        private XDocument _document;
        protected XDocument Document
        {
            get
            {
                return this._document;
            }
            set { this._document = value; }
        }

        /// <summary>
        /// The getter throws NullReferenceException when there is no ss:Name attribute. The private
        /// setter rejects empty names and does nothing when the attribute is missing.
        /// </summary>
        public string Name
        {
            get
            {
                return this.WorksheetElement.Attribute(XlmlWorkbook.Namespace + "Name").Value;
            }
            private set
            {
                XAttribute nameNode = this.WorksheetElement.Attribute(XlmlWorkbook.Namespace + "Name");
                if (nameNode != null)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        nameNode.SetValue(value);
                    }
                    else
                    {
                        throw new ArgumentNullException(ToString() + ".Name does not take null or empty strings.");
                    }
                }
            }
        }

        internal XlmlWorksheet(XDocument document, XElement worksheetNode)
        {
            Document = document;
            WorksheetElement = worksheetNode;
        }

        protected XElement WorksheetElement
        {
            get { return _worksheetElement; }
            set { _worksheetElement = value; }
        }
        /// <summary>
        /// Returns the header row, creating a Table (declared as zero columns by one row) and an
        /// empty Row when either is missing. Reading this property can therefore add elements to
        /// the document, which a later Save writes out.
        /// </summary>
        protected XElement FirstRowNode
        {
            get
            {
                XElement tableNode = this.WorksheetElement.Element(XlmlWorkbook.Namespace + "Table");
                if (tableNode == null)
                {
                    tableNode = new XElement(XlmlWorkbook.Namespace + "Table");
                    tableNode.SetAttributeValue(XlmlWorkbook.Namespace + "ExpandedColumnCount", 0);
                    tableNode.SetAttributeValue(XlmlWorkbook.Namespace + "ExpandedRowCount", 1);
                    this.WorksheetElement.Add(tableNode);
                }
                XElement rowNode = tableNode.Element(XlmlWorkbook.Namespace + "Row");
                if (rowNode == null)
                {
                    rowNode = new XElement(XlmlWorkbook.Namespace + "Row");
                    tableNode.Add(rowNode);
                }
                return rowNode;
            }
        }

        /// <summary>
        /// Returns null only when building the row raises FieldAccessException.
        /// </summary>
        public IRow FirstRow
        {
            get
            {
                try
                {
                    return new XlmlRow(FirstRowNode);
                }
                catch (FieldAccessException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a header that is not present.
        /// </summary>
        public IColumn Column(string columnName)
        {
            return ColumnSet.Columns[columnName];
        }

        /// <summary>
        /// Appends a header cell with no ss:Index, so its column number is one past the last cell's
        /// number. A name already in the header row would make later header lookups throw, because
        /// ColumnHeaderIndex builds a dictionary keyed by header text.
        /// </summary>
        public void AddColumn(string columnName)
        {
            XElement dataNode = new XElement(XlmlWorkbook.Namespace + "Data");
            dataNode.SetAttributeValue(XlmlWorkbook.Namespace + "Type", "String");
            dataNode.Value = columnName;

            XElement cellNode = new XElement(XlmlWorkbook.Namespace + "Cell");
            cellNode.Add(dataNode);

            FirstRowNode.Add(cellNode);
            IncrementColumnCount(); 
        }
        /// <summary>
        /// Adds a new Row at the end of the Table whose only cell holds rowName under the named
        /// header. The header's column number comes from its ss:Index, or from counting cells along
        /// the header row as in XlmlColumn.Index.
        /// </summary>
        public IRow AddRow(string columnName, string rowName)
        {
            if (FirstRowNode == null)
            {
                throw new FieldAccessException(ToString() + ".AddRow(string, string) : Could not find the first row.");
            }
            // Picks the first header cell whose Data text equals columnName; cells without Data
            // are skipped.
            XElement columnNode = FirstRowNode.Elements(XlmlWorkbook.Namespace + "Cell")
                    .Select(headerCell => new { rowCell = headerCell, dataElement = headerCell.Element(XlmlWorkbook.Namespace + "Data") })
                    .Where(q => q.dataElement != null && q.dataElement.Value == columnName)
                    .Select(q => q.rowCell).FirstOrDefault();
            
            if (columnNode == null)
            {
                throw new ArgumentOutOfRangeException(ToString() + ".AddRow(string, string) : Could not find the relevant column");
            }

            long index;
            XAttribute indexAttribute = columnNode.Attribute(XlmlWorkbook.Namespace + "Index");
            if (indexAttribute != null)
            {
                index = Convert.ToInt64(indexAttribute.Value);
            }
            else
            {
                index = 0;
                foreach (XElement cell in columnNode.Parent.Elements(XlmlWorkbook.Namespace + "Cell"))
                {
                    indexAttribute = cell.Attribute(XlmlWorkbook.Namespace + "Index");
                    if (indexAttribute != null)
                    {
                        index = Convert.ToInt64(indexAttribute.Value);
                    }
                    else
                    {
                        index++;
                    }
                    if (cell == columnNode)
                    {
                        break;
                    }
                }
            }

            XElement rowData = new XElement(XlmlWorkbook.Namespace + "Data");
            rowData.Value = rowName;
            rowData.SetAttributeValue(XlmlWorkbook.Namespace + "Type", "String");

            XElement rowCell = new XElement(XlmlWorkbook.Namespace + "Cell");
            rowCell.Add(rowData);
            // A row's first cell without ss:Index is column 1, so the attribute is needed only
            // beyond that. For a header in column 3, the new row is a single Cell with ss:Index 3.
            if (index > 1)
            {
                rowCell.SetAttributeValue(XlmlWorkbook.Namespace + "Index", index);
            }

            XElement rowNode = new XElement(XlmlWorkbook.Namespace + "Row");
            rowNode.Add(rowCell);

            // The Table exists here because FirstRowNode was read above, which creates it if
            // needed.
            this.WorksheetElement.Element(XlmlWorkbook.Namespace + "Table").Add(rowNode);
            IncrementRowCount();
            return new XlmlRow(rowNode);
        }

        /// <summary>
        /// Returns a rectangular grid with one line per row and one column per non-empty header, in
        /// the order of each row's ColumnValues. Every row is read through the same first-row
        /// headers, so every line has the same width, and a missing cell gives the empty string.
        /// The header row is included. Rows whose values are all empty or whitespace are dropped,
        /// and if no rows are kept the result is a 0 by 0 array.
        /// </summary>
        public string[,] GetData()
        {
            IEnumerable<XElement> rows = this.WorksheetElement.Element(XlmlWorkbook.Namespace + "Table").Elements(XlmlWorkbook.Namespace + "Row");
            List<string[]> values = new List<string[]>();
            foreach (XElement row in rows)
            {
                XlmlColumnSet xlmlRow = new XlmlColumnSet(Document, row);
                // To avoid rows that only have one empty column:
                string[] columnList = xlmlRow.ColumnValues.Values.ToArray();
                if (columnList.Any(s => !string.IsNullOrEmpty(s.Trim())))
                {
                    values.Add(columnList);
                }
            }
            if (!values.Any())
            {
                return new string[0, 0];
            }
            // The width is taken from the first kept line, which matches every other line because
            // they share one header set.
            string[,] returnValue = new string[values.Count(), values.First().Count()];
            for (int i = 0; i < returnValue.GetLength(0); i++)
            {
                string[] currentRow = values[i];
                for (int j = 0; j < returnValue.GetLength(1); j++)
                {
                    returnValue[i,j] = currentRow[j];
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Writes newRowName into the named column of the first row whose value there equals
        /// rowName, or appends a new row holding newRowName when no row matches. The header row is
        /// scanned too, and a row lacking a cell in that column reads as the empty string, so an
        /// empty rowName picks the first such row.
        /// </summary>
        public void UpdateColumn(string columnName, string rowName, string newRowName)
        {
            // Throws KeyNotFoundException if columnName is not a header.
            long columnIndex = this.ColumnSet.Columns[columnName].Index;

            // Find the target row:
            XlmlColumnSet targetRow = null;
            var rows = WorksheetElement.Element(XlmlWorkbook.Namespace + "Table").Elements(XlmlWorkbook.Namespace + "Row");
            bool foundRow = false;
            foreach (var row in rows)
            {
                targetRow = new XlmlColumnSet(Document, row);
                if (targetRow[columnIndex] == rowName)
                {
                    foundRow = true;
                    break;
                }
            }
            // foundRow is needed because targetRow still holds the last row scanned when nothing
            // matched.
            if (foundRow)
            {
                // Updates the existing cell, or inserts one at columnIndex when the row has none
                // there.
                targetRow.UpdateColumn(columnIndex, newRowName);
            }
            else
            {
                this.AddRow(columnName, newRowName);
            }
        }

        /// <summary>
        /// Returns one entry per Row, header row included. Each entry holds the text of the whole
        /// Cell at the named column, or the empty string when the row has no cell there.
        /// </summary>
        public string[] GetColumnData(string columnName)
        {
            if (FirstRow == null)
            {
                return new string[0];
            }
            XElement tableNode = WorksheetElement.Element(XlmlWorkbook.Namespace + "Table");
            long columnCount = ColumnCount;
            var results = new List<string>();
            long columnNumber = ColumnSet.Columns[columnName].Index;
            foreach (XElement row in tableNode.Elements(XlmlWorkbook.Namespace + "Row"))
            {
                var cellList = row.Elements(XlmlWorkbook.Namespace + "Cell");
                // Walks the cells with a running 1-based number that an ss:Index attribute resets.
                // It stops at the target, or once the number passes either the target or the
                // declared column count. For target 3 and cells [A, B ss:Index=5]: A is 1, B jumps
                // to 5, which is past 3, so the entry stays empty.
                long index = 1;
                // The placeholder is added before the scan so that a row without the column still
                // contributes an empty entry, keeping positions aligned with rows.
                results.Add(string.Empty);
                foreach (XElement cell in cellList)
                {
                    if (cell.Attribute(XlmlWorkbook.Namespace + "Index") != null)
                    {
                        index = Convert.ToInt32(cell.Attribute(XlmlWorkbook.Namespace + "Index").Value);
                    }
                    if (index == columnNumber)
                    {
                        // cell.Value concatenates all text beneath the Cell, not just its Data
                        // child.
                        results[results.Count - 1] = cell.Value;
                        break;
                    }
                    else if (index > columnNumber || (columnCount != NO_COLUMN_COUNT && index > columnCount))
                    {
                        break;
                    }
                    index++;
                }
            }
            return results.ToArray();
        }
    }
}
