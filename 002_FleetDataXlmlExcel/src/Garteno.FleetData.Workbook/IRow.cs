/*
 * Declares a row whose values are reachable as a name-to-value dictionary, by column name, or as
 * an array.
 */
using System.Collections.Generic;

namespace Garteno.FleetData.Workbook
{
    internal interface IRow
    {
        IDictionary<string, string> Values { get; }

        string this[string columnName] { get; }

        string[] ToValueArray();
    }
}
