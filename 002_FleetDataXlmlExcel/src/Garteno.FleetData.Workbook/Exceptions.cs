/*
 * Declares a parameterless exception signalling missing workbook data.
 */
using System;

namespace Garteno.FleetData.Workbook
{
    public class MissingDataException : Exception
    {
    }
}
