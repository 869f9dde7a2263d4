/*
 * Holds, behind private setters, the column used to locate a record together with that record's
 * header-to-value map, as returned by the reader.
 */
using System.Collections.Generic;

namespace Garteno.FleetData.Xlml
{
    public class Record : IRecord
    {
        public Record(string serialNumber, IDictionary<string, string> values)
        {
            SerialNumberColumn = serialNumber;
            Values = values;
        }

        public string SerialNumberColumn { get; private set; }
        public IDictionary<string, string> Values { get; private set; }
    }
}
