/*
 * Wraps one Row element and exposes its values keyed by the header texts of the table's first row,
 * through a lazily created XlmlColumnSet. The header row itself therefore maps each header to its
 * own text, which is how GetHeaders gets the names.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Garteno.FleetData.Workbook;
using System.Linq;

namespace Garteno.FleetData.Xlml
{
    internal class XlmlRow:IRow
    {
        internal XlmlRow(XElement rowNode)
        {
            RowElement = rowNode;
        }
        /// <summary>
        /// Creates a detached Row that belongs to no table until the caller adds it to one.
        /// </summary>
        internal XlmlRow(XDocument xmlDocument)
        {
            RowElement = new XElement(XlmlWorkbook.Namespace+"Row");
        }

        private XElement _rowElement;
        internal XElement RowElement
        {
            get { return _rowElement; }
            private set { _rowElement=value; }
        }

        internal XDocument Document { get; set; }
        private IColumnSet _columnSet = null;

        public string this[string columnName]
        {
            get
            {
                // An unknown header name throws KeyNotFoundException.
                return  this.ColumnSet.ColumnValues[columnName];
            }
        }
        /// <summary>
        /// Returns the column set's cached dictionary itself, not a copy.
        /// </summary>
        public IDictionary<string,string> Values
        {
            get
            {
                return ColumnSet.ColumnValues;
            }
        }
        internal IColumnSet ColumnSet
        {
            get
            {
                if (_columnSet == null)
                {
                    _columnSet = new XlmlColumnSet(Document, RowElement);
                }
                return _columnSet;
            }
            set { this._columnSet = value; }
        }
        public string[] ToValueArray()
        {
            // Lists the values in the dictionary's enumeration order.
            return new List<string>(ColumnSet.ColumnValues.Values).ToArray();
        }
    }
}
