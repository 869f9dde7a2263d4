/*
 * Defines a small exception hierarchy: WorksheetMissingException and ColumnMissingException both
 * derive from MissingDataException, so catching the base type handles either missing-data case.
 */
using System;
namespace Garteno.FleetData.Xlml
{
    public class WorksheetMissingException : MissingDataException
    {
        public WorksheetMissingException()
            : base()
        {
        }
    }

    public class ColumnMissingException : MissingDataException
    {
        public ColumnMissingException()
            : base()
        {
        }
    }

    public class MissingDataException : Exception
    {
        public MissingDataException()
            : base()
        {
        }
    }
}
