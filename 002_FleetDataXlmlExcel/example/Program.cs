/*
 * Command-line front end to the workbook reader: the first argument is the file path, the second
 * picks one operation, and any later arguments go to that operation in order. The read commands
 * print worksheet names, headers, the whole grid, one column or one record, while the add and
 * insert commands change the file and print nothing.
 */
using System;
using System.Collections.Generic;

namespace Garteno.FleetData.Xlml.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            IReader reader = new XlmlReader();
            // With fewer than two arguments the command is empty, so it falls to the default case
            // and prints the usage.
            string command = args.Length > 1 ? args[1] : "";
            switch (command)
            {
                case "worksheets":
                    Print(reader.GetWorksheets(args[0]));
                    break;
                case "headers":
                    Print(reader.GetHeaders(args[0], args[2]));
                    break;
                case "data":
                    string[,] data = reader.GetData(args[0], args[2]);
                    // GetData returns a rectangular array, so each row is copied into its own
                    // array before its cells are joined with a separator.
                    for (int i = 0; i < data.GetLength(0); i++)
                    {
                        var row = new string[data.GetLength(1)];
                        for (int j = 0; j < row.Length; j++)
                        {
                            row[j] = data[i, j];
                        }
                        Console.WriteLine(string.Join(" | ", row));
                    }
                    break;
                case "column":
                    Print(reader.GetColumnData(args[0], args[2], args[3]));
                    break;
                case "record":
                    // Prints each header of the matching record next to its value.
                    foreach (var value in reader.GetRecord(args[0], args[2], args[3], args[4]).Values)
                    {
                        Console.WriteLine(value.Key + ": " + value.Value);
                    }
                    break;
                case "addcolumn":
                    reader.AddColumn(args[0], args[2], args[3]);
                    break;
                case "addrow":
                    reader.AddRow(args[0], args[2], args[3], args[4]);
                    break;
                case "insert":
                    reader.InsertIntoExistingRow(args[0], args[2], args[3], args[4]);
                    break;
                default:
                    Console.Error.WriteLine("usage: XlmlExample.exe FILE worksheets | headers SHEET | data SHEET | column SHEET COLUMN"
                        + " | record SHEET COLUMN SERIAL | addcolumn SHEET COLUMN | addrow SHEET COLUMN VALUE | insert SHEET COLUMN SERIAL");
                    return 1;
            }
            return 0;
        }

        private static void Print(IEnumerable<string> values)
        {
            foreach (string value in values)
            {
                Console.WriteLine(value);
            }
        }
    }
}
