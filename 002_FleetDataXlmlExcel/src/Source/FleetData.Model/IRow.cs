using System.Collections.Generic;

namespace Garteno.FleetData.Workbook
{
    internal interface IRow
    {
        string this[string columnName] { get; }
        IDictionary<string,string> Values { get; }
        string[] ToValueArray();
    }
}
