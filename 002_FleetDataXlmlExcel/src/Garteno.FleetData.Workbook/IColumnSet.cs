/*
 * Declares a column collection keyed by name, with string values per key, a count, and add and
 * update operations addressed by a long index.
 */
using System.Collections.Generic;

namespace Garteno.FleetData.Workbook
{
    internal interface IColumnSet
    {
        IDictionary<string, IColumn> Columns { get; }

        IDictionary<string, string> ColumnValues { get; }

        long Count { get; }

        void UpdateColumn(long index, string newRowName);

        void AddColumn(long index, string newRowName);
    }
}
