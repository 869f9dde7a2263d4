/*
 * Declares a record exposing a serial-number column name and its values as a string dictionary.
 */
using System.Collections.Generic;

namespace Garteno.FleetData.Xlml
{
    public interface IRecord
    {
        string SerialNumberColumn { get; }

        IDictionary<string, string> Values { get; }

    }
}
