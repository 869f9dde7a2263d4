/*
 * Represents one spreadsheet column through a single Cell element, usually the header cell in the
 * table's first row. Index works out the column's 1-based number, either from the cell's ss:Index
 * attribute or by counting cells along its row, and caches the result. Row then walks every Row in
 * the enclosing Table, looks at the cell with that same number and returns the first row whose
 * cell text equals the requested value.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Garteno.FleetData.Workbook;

namespace Garteno.FleetData.Xlml
{
    internal class XlmlColumn:IColumn
    {
        private XElement _columnElement;
        /// <summary>
        /// Cached column number, null until Index is first read and never recomputed afterwards, so
        /// moving the cell later leaves it stale.
        /// </summary>
        private long? _index;

        internal XElement ColumnElement
        {
            get { return _columnElement; }
            private set { _columnElement = value; }
        }

        /// <summary>
        /// Builds a detached Cell holding an empty Data element typed String; the caller sets the
        /// text and inserts the cell into a row.
        /// </summary>
        internal XlmlColumn(XDocument xlmlDocument)
        {
            XElement data = new XElement(XlmlWorkbook.Namespace+"Data");
            data.SetAttributeValue(XlmlWorkbook.Namespace+"Type","String");
            ColumnElement = new XElement(XlmlWorkbook.Namespace + "Cell");
            ColumnElement.Add(data);
        }
        /// <summary>
        /// Accepts either a Cell or its Data child; a Data element is swapped for its parent, so
        /// Data input is normalised to its Cell.
        /// </summary>
        internal XlmlColumn(XElement columnElement)
        {
            if (columnElement.Name.LocalName == "Data")
            {
                ColumnElement = columnElement.Parent;
            }
            else
            {
                ColumnElement = columnElement;
            }
        }
        public long Index
        {
            get
            {
                if (!_index.HasValue)
                {
                    XAttribute indexNode = ColumnElement.Attribute(XlmlWorkbook.Namespace + "Index");
                    if (indexNode != null)
                    {
                        _index = Convert.ToInt64(indexNode.Value);
                        return _index.Value;
                    }
                    else
                    {
                        // Counts cells along the row, 1-based: a cell with ss:Index jumps to that
                        // number, and any other cell takes the previous number plus one. For cells
                        // [A, B ss:Index=5, C], A is 1, B is 5 and C is 6. First() throws
                        // InvalidOperationException for a cell that is not inside a Row.
                        long cellIndex = 0;
                        foreach (XElement cell in ColumnElement.Ancestors(XlmlWorkbook.Namespace + "Row").First().Elements(XlmlWorkbook.Namespace + "Cell"))
                        {
                            indexNode = cell.Attribute(XlmlWorkbook.Namespace + "Index");
                            if (indexNode != null)
                            {
                                cellIndex = Convert.ToInt64(indexNode.Value);
                            }
                            else
                            {
                                cellIndex++;
                            } 
                            // Cells are matched by their Data element compared by reference, so a
                            // cell with no Data child is never found this way.
                            if (cell.Element(XlmlWorkbook.Namespace + "Data") != null && cell.Element(XlmlWorkbook.Namespace + "Data") == ColumnElement.Element(XlmlWorkbook.Namespace + "Data"))
                            {
                                _index = cellIndex;
                                break;
                            }
                        }
                        if (!_index.HasValue)
                        {
                            throw new ArgumentOutOfRangeException(ToString() + ": Could not find column index.");
                        }
                    }
                }
                return _index.Value;
            }
        }
        public IRow Row(string rowName)
        {
            // Scans every row in the table, header row included. Within each row only the cell
            // whose computed number equals Index is examined, and a text mismatch or a missing
            // Data element moves straight on to the next row.
            foreach (XElement row in ColumnElement.Ancestors(XlmlWorkbook.Namespace + "Table").First().Elements(XlmlWorkbook.Namespace + "Row"))
            {
                long index = 0;
                XAttribute indexNode = null;
                foreach (XElement cell in row.Elements(XlmlWorkbook.Namespace + "Cell"))
                {
                    indexNode = cell.Attribute(XlmlWorkbook.Namespace + "Index");
                    if (indexNode != null)
                    {
                        index = Convert.ToInt64(indexNode.Value);
                    }
                    else
                    {
                        index++;
                    }
                    // Reading Index here may throw when the column's own cell cannot be located.
                    if (Index != index)
                    {
                        continue;
                    }
                    XElement dataNode = cell.Element(XlmlWorkbook.Namespace + "Data");
                    if (dataNode == null || !dataNode.Value.Equals(rowName))
                    {
                        break;
                    }
                    return new XlmlRow(row);
                }
            }
            throw new ArgumentOutOfRangeException(ToString() + string.Format(".Row(string) : Could not retrieve row '{0}'.",rowName));
        }
    }
}
