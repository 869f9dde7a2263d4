/*
 * Presents one Row element as a set of values keyed by the header texts found in the first Row of
 * the same Table. Lazily built caches chain together: Cells lists the row's cells, NodeIndex maps
 * each cell's 1-based column number to the cell, ValueIndex maps numbers to cell text,
 * ColumnHeaderIndex maps header text to number from the first row, and ColumnValues joins the last
 * two. Writes go through AddColumn and UpdateColumn. These edit the XML, keep NodeIndex in step
 * and drop the derived caches through ClearCachedValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Garteno.FleetData.Workbook;

namespace Garteno.FleetData.Xlml
{
    internal class XlmlColumnSet:IColumnSet
    {
        /// <summary>
        /// Holds the deferred Elements query rather than a snapshot, so each enumeration sees the
        /// row's current cells.
        /// </summary>
        private IEnumerable<XElement> _cells;

        private IEnumerable<XElement> Cells
        {
            get
            {
                if (_cells == null)
                {
                    _cells = RowElement.Elements(XlmlWorkbook.Namespace+"Cell");
                }
                return this._cells;
            }
            set { this._cells = value; }
        }

        private Dictionary<long,XElement> _nodeIndex=null;
        /// <summary>
        /// Maps column number to cell for this row. Dictionary.Add throws ArgumentException if two
        /// cells resolve to the same number: for cells [A, B ss:Index=1], A counts as 1 and B is
        /// also 1.
        /// </summary>
        private Dictionary<long,XElement> NodeIndex
        {
            get
            {
                if (_nodeIndex == null)
                {
                    _nodeIndex = new Dictionary<long, XElement>();
                    foreach (XElement node in Cells)
                    {
                        _nodeIndex.Add(GetIndex(node,this.Cells), node);
                    }
                }
                return _nodeIndex;
            }
            set { _nodeIndex = value; }
        }

        private Dictionary<long,string> _valueIndex=null;
        /// <summary>
        /// Maps column number to cell text; a cell without a Data child maps to the empty string.
        /// </summary>
        private Dictionary<long,string> ValueIndex
        {
            get
            {
                if (_valueIndex == null)
                {
                    _valueIndex = new Dictionary<long, string>();
                    foreach(long index in NodeIndex.Keys)
                    {
                        _valueIndex.Add(index, GetValue(NodeIndex[index]));
                    }
                }
                return _valueIndex;
            }
        }

        private Dictionary<string, long> _columnHeaderIndex = null;
        /// <summary>
        /// Maps header text to column number, read from the table's first row whatever row this set
        /// wraps. Headers with empty text are skipped, and a repeated header text makes
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<string,long> ColumnHeaderIndex
        {
            get
            {
                if (_columnHeaderIndex == null)
                {
                    _columnHeaderIndex = new Dictionary<string, long>();
                    foreach (XElement columnNode in FirstRowElement.Elements(XlmlWorkbook.Namespace + "Cell"))
                    {
                        if (!string.IsNullOrEmpty(GetValue(columnNode)))
                        {
                            _columnHeaderIndex.Add(GetValue(columnNode), GetIndex(columnNode, FirstRowElement.Elements(XlmlWorkbook.Namespace + "Cell")));
                        }
                    }
                }
                return _columnHeaderIndex;
            }
        }

        private Dictionary<string, string> _columns=null;
        /// <summary>
        /// Maps each header to this row's value in that column. A header with no cell here yields
        /// the empty string, so every row read against the same table gets the same keys.
        /// </summary>
        public IDictionary<string,string> ColumnValues
        {
            get
            {
                if (_columns == null)
                {
                    _columns = new Dictionary<string, string>();
                    foreach (string key in this.ColumnHeaderIndex.Keys)
                    {
                        _columns.Add(key, GetValueInColumn(key));
                    }
                }
                return _columns;
            }
        }

        /// <summary>
        /// Built afresh on every read. Each header maps to an XlmlColumn over this row's cell at
        /// the header's number. The NodeIndex lookup throws KeyNotFoundException when this row has
        /// no cell there, and cells without Data are left out.
        /// </summary>
        public IDictionary<string,IColumn> Columns
        {
            get
            {
                Dictionary<string, IColumn> columns = new Dictionary<string, IColumn>();
                foreach (string key in this.ColumnHeaderIndex.Keys)
                {
                    XElement columnData = NodeIndex[ColumnHeaderIndex[key]].Element(XlmlWorkbook.Namespace + "Data");
                    if (columnData != null)
                    {
                        columns.Add(key, new XlmlColumn(columnData));
                    }
                }
                return columns;
            }
        }

        /// <summary>
        /// Reading an unknown header returns the empty string; writing to one is ignored without
        /// error.
        /// </summary>
        internal string this[string columnName]
        {
            get
            {
                if (this.ColumnValues.ContainsKey(columnName))
                {
                    return this.ColumnValues[columnName];
                }
                return string.Empty;
            }
            set
            {
                if (ColumnValues.ContainsKey(columnName))
                {
                    SetValueInColumn(columnName,value);
                }
            }
        }

        /// <summary>
        /// Only updates a cell that already exists in this row; when the header is known but the
        /// row has no cell at its number, nothing is written.
        /// </summary>
        private void SetValueInColumn(string columnName, string value)
        {
            if (!ColumnHeaderIndex.ContainsKey(columnName))
            {
                throw new ArgumentOutOfRangeException(ToString()+string.Format(".ValueInColumn(string) : Cannot a find the column '{0}'",columnName));
            }
            long index;
            if (ColumnHeaderIndex.TryGetValue(columnName, out index) && NodeIndex.ContainsKey(index))
            {
                UpdateColumn(index, value);
            }
        }

        /// <summary>
        /// Counts non-empty header texts, not the cells in this row.
        /// </summary>
        public long Count
        {
            get
            {
                return ColumnHeaderIndex.Count;
            }
        }

        /// <summary>
        /// Returns the value at a raw column number, or the empty string when this row has no cell
        /// there.
        /// </summary>
        internal string this[long index]
        {
            get
            {
                if (ValueIndex.ContainsKey(index))
                {
                    return ValueIndex[index];
                }
                return string.Empty;
            }
        }

        private string GetValueInColumn(string columnName)
        {
            if (!ColumnHeaderIndex.ContainsKey(columnName))
            {
                throw new ArgumentOutOfRangeException(ToString()+string.Format(".ValueInColumn(string) : Cannot a find the column '{0}'",columnName));
            }
            if (!ValueIndex.ContainsKey(ColumnHeaderIndex[columnName]))
            {
                return string.Empty;
            }
            return ValueIndex[ColumnHeaderIndex[columnName]];
        }

        /// <summary>
        /// Returns the 1-based column number of cellNode within cells. An explicit ss:Index wins;
        /// otherwise numbering starts at 1 and walks the earlier cells, resetting to one past any
        /// ss:Index it meets. For cells [A, B ss:Index=4, C]: A is 1, and for C the count goes 1,
        /// then 2 after A, then 5 after B, so C is 5.
        /// </summary>
        private long GetIndex(XElement cellNode, IEnumerable<XElement> cells)
        {
            long index;
            if (TryGetIndexAttribute(cellNode, out index)) return index;

            // If the index is not given default to 1-based 
            // index calculation:
            index = 1;
            foreach (var item in cells)
            {
                // If the current node is the same as that passed
                // into this method... stop.
                if (item.Equals(cellNode)) break;

                // If the current node has an index attribute... get it.
                // If not, just use the previous index incremented.
                long itemIndex;
                if (TryGetIndexAttribute(item, out itemIndex)) index = itemIndex + 1;
                else index++;
            }
            return index;
        }
        /// <summary>
        /// Parses ss:Index with Convert.ToInt64, so non-numeric text throws FormatException.
        /// </summary>
        private bool TryGetIndexAttribute(XElement cell, out long index)
        {
            XAttribute indexAttribute;
            indexAttribute = cell.Attribute(XlmlWorkbook.Namespace + "Index");
            if (indexAttribute == null)
            {
                index = 0;
                return false;
            }
            index = Convert.ToInt64(indexAttribute.Value);
            return true;
        }
        private string GetValue(XElement cell)
        {
            var dataNode = cell.Element(XlmlWorkbook.Namespace + "Data");
            if (dataNode != null)
            {
                return dataNode.Value;
            }
            return string.Empty;
        }

        internal XlmlColumnSet(XDocument xlmlDocument, XElement rowElement)
        {
            RowElement = rowElement;
            Document = xlmlDocument;
        }
        internal XDocument Document { get; set; }

        private XElement _rowElement;
        private XElement RowElement
        {
            get { return _rowElement; }
            set { _rowElement = value; }
        }

        private XElement _firstRowElement=null;
        /// <summary>
        /// First Row of the enclosing Table, cached after the first read; First() throws
        /// InvalidOperationException if the row is not inside a Table.
        /// </summary>
        private XElement FirstRowElement
        {
            get
            {
                if (_firstRowElement == null)
                {
                    _firstRowElement = RowElement.Ancestors(XlmlWorkbook.Namespace + "Table").First().Elements(XlmlWorkbook.Namespace + "Row").First();
                }
                return _firstRowElement;
            }
        }

        /// <summary>
        /// Writes newRowName into this row at column number index, updating the existing cell there
        /// if there is one. A new cell gets an explicit ss:Index so its number does not depend on
        /// its position. It is placed after the existing cell with the highest smaller number, else
        /// before the one with the lowest larger number, else appended. With cells at {1, 2, 5} and
        /// index 3, it goes after cell 2.
        /// </summary>
        public void AddColumn(long index, string newRowName)
        {
            if (NodeIndex.ContainsKey(index))
            {
                UpdateColumn(index,newRowName);
                return;
            }
            else
            {
                XlmlColumn xlmlColumn = new XlmlColumn(Document);
                xlmlColumn.ColumnElement.Element(XlmlWorkbook.Namespace + "Data").Value = newRowName;
                UpdateCellIndex(xlmlColumn.ColumnElement, index);

                IEnumerable<long> below = from nodeIndex in NodeIndex.Keys
                                          where nodeIndex < index
                                          select nodeIndex;
                IEnumerable<long> above = from nodeIndex in NodeIndex.Keys
                                          where nodeIndex > index
                                          select nodeIndex;
                if (below.Any())
                {
                    NodeIndex[below.Max()].AddAfterSelf(xlmlColumn.ColumnElement);
                }
                else if (above.Any())
                {
                    NodeIndex[above.Min()].AddBeforeSelf(xlmlColumn.ColumnElement);
                }
                else
                {
                    RowElement.Add(xlmlColumn.ColumnElement);
                }
                // NodeIndex is updated by hand rather than rebuilt, because ClearCachedValues
                // keeps it.
                NodeIndex.Add(index, xlmlColumn.ColumnElement);
                ClearCachedValues();
            }
        }
        /// <summary>
        /// Sets the text of the cell at index, adding a Data child typed String if it is missing.
        /// When there is no cell at that index, AddColumn creates one; AddColumn only calls back
        /// here for an existing index, so the two never loop.
        /// </summary>
        public void UpdateColumn(long index, string newRowName)
        {
            if (!NodeIndex.ContainsKey(index))
            {
                AddColumn(index, newRowName);
                return;
            }
            XElement dataNode = NodeIndex[index].Element(XlmlWorkbook.Namespace + "Data");
            if (dataNode != null)
            {
                dataNode.Value = newRowName;
            }
            else
            {
                XElement data = new XElement(XlmlWorkbook.Namespace+"Data",newRowName);
                data.SetAttributeValue(XlmlWorkbook.Namespace+"Type", "String");
                NodeIndex[index].Add(data);
            }
            // Pins the computed number as an explicit ss:Index, so this cell's number no longer
            // depends on the cells before it.
            UpdateCellIndex(NodeIndex[index], index);
            ClearCachedValues();
        }
        /// <summary>
        /// Drops the derived caches only. _nodeIndex and _cells survive, so callers must keep
        /// NodeIndex current themselves.
        /// </summary>
        private void ClearCachedValues()
        {
            _valueIndex = null;
            _columnHeaderIndex = null;
            _columns = null;
        }
        private void UpdateCellIndex(XElement cellElement, long index)
        {
            cellElement.SetAttributeValue(XlmlWorkbook.Namespace+"Index",index.ToString());
        }
    }
}
