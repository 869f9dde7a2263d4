/*
 * Declares a workbook holding worksheets keyed by name, plus a Save operation.
 */
using System.Collections.Generic;

namespace Garteno.FleetData.Workbook
{
    internal interface IWorkbook
    {
        void Save();

        Dictionary<string, IWorksheet> Worksheets { get; }

    }
}
