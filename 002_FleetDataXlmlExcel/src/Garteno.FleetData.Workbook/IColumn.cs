/*
 * Contract for a worksheet column: its numeric position and a lookup of a row by value.
 */
using System;

namespace Garteno.FleetData.Workbook
{
    internal interface IColumn
    {
        long Index { get; }
        IRow Row(string rowName);
    }
}
