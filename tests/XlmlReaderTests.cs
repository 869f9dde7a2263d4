/*
 * Tests the workbook reader on a SpreadsheetML file that is written to a temp file before each
 * test. The file holds a Fleet sheet, whose rows skip cells by ss:Index or hold no cells at all,
 * and a one-cell Drivers sheet. The read tests check how sparse rows are placed into columns. The
 * write tests read the file again to check the saved cells and that the Table's expanded row and
 * column counts grow.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Garteno.FleetData.Xlml;
using Xunit;

namespace FleetData.Tests
{
    public class XlmlReaderTests : IDisposable
    {
        // The third row skips Make and the fourth holds Make alone; the last row holds no value.
        private const string Workbook = @"<?xml version=""1.0""?>
<Workbook xmlns=""urn:schemas-microsoft-com:office:spreadsheet"" xmlns:ss=""urn:schemas-microsoft-com:office:spreadsheet"">
 <Worksheet ss:Name=""Fleet"">
  <Table ss:ExpandedColumnCount=""3"" ss:ExpandedRowCount=""5"">
   <Row><Cell><Data ss:Type=""String"">Serial</Data></Cell><Cell><Data ss:Type=""String"">Make</Data></Cell><Cell><Data ss:Type=""String"">Model</Data></Cell></Row>
   <Row><Cell><Data ss:Type=""String"">SN1</Data></Cell><Cell><Data ss:Type=""String"">Volvo</Data></Cell><Cell><Data ss:Type=""String"">FH16</Data></Cell></Row>
   <Row><Cell><Data ss:Type=""String"">SN2</Data></Cell><Cell ss:Index=""3""><Data ss:Type=""String"">Actros</Data></Cell></Row>
   <Row><Cell ss:Index=""2""><Data ss:Type=""String"">Scania</Data></Cell></Row>
   <Row/>
  </Table>
 </Worksheet>
 <Worksheet ss:Name=""Drivers"">
  <Table ss:ExpandedColumnCount=""1"" ss:ExpandedRowCount=""1""><Row><Cell><Data ss:Type=""String"">Name</Data></Cell></Row></Table>
 </Worksheet>
</Workbook>";

        /// <summary>
        /// GetTempFileName creates the file; the constructor then overwrites it with the workbook,
        /// and Dispose deletes it.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();
        private readonly IReader _reader = new XlmlReader();

        public XlmlReaderTests()
        {
            File.WriteAllText(_file, Workbook);
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        /// <summary>
        /// Reads a count attribute straight from the saved XML of the first Table, which belongs to
        /// the Fleet sheet.
        /// </summary>
        private string TableCount(string attribute)
        {
            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            return XDocument.Load(_file).Descendants(ss + "Table").First().Attribute(ss + attribute).Value;
        }

        [Fact]
        public void GetWorksheets_ListsTheWorksheetNames()
        {
            Assert.Equal(new[] { "Fleet", "Drivers" }, _reader.GetWorksheets(_file));
        }

        [Fact]
        public void GetHeaders_ReturnsTheFirstRow()
        {
            Assert.Equal(new[] { "Serial", "Make", "Model" }, _reader.GetHeaders(_file, "Fleet"));
        }

        [Fact]
        public void GetData_PlacesCellsByIndexAndLeavesOutRowsWithNoValue()
        {
            // Five rows are declared but only four come back because the empty row is dropped;
            // cells skipped by ss:Index become empty strings, so SN2's row, which jumps from
            // column 1 to column 3, gets an empty Make.
            Assert.Equal(new[,]
            {
                { "Serial", "Make", "Model" },
                { "SN1", "Volvo", "FH16" },
                { "SN2", "", "Actros" },
                { "", "Scania", "" }
            }, _reader.GetData(_file, "Fleet"));
        }

        [Fact]
        public void GetColumnData_GivesOneEntryPerRow()
        {
            // Unlike GetData, the column keeps an entry for every row, the empty fifth row
            // included, and it gives the same five entries once the expanded counts are removed
            // from the Table.
            Assert.Equal(new[] { "Model", "FH16", "Actros", "", "" }, _reader.GetColumnData(_file, "Fleet", "Model"));

            File.WriteAllText(_file, Workbook.Replace(@" ss:ExpandedColumnCount=""3"" ss:ExpandedRowCount=""5""", ""));
            Assert.Equal(new[] { "Model", "FH16", "Actros", "", "" }, _reader.GetColumnData(_file, "Fleet", "Model"));
        }

        [Fact]
        public void GetRecord_KeysTheMatchingRowByHeader()
        {
            IRecord record = _reader.GetRecord(_file, "Fleet", "Serial", "SN2");

            Assert.Equal("SN2", record.Values["Serial"]);
            Assert.Equal("", record.Values["Make"]);
            Assert.Equal("Actros", record.Values["Model"]);
        }

        [Fact]
        public void AddColumn_SavesANewHeader()
        {
            _reader.AddColumn(_file, "Fleet", "Owner");

            Assert.Equal(new[] { "Serial", "Make", "Model", "Owner" }, _reader.GetHeaders(_file, "Fleet"));
            Assert.Equal("4", TableCount("ExpandedColumnCount"));
        }

        [Fact]
        public void AddRow_SavesTheValueUnderItsColumn()
        {
            _reader.AddRow(_file, "Fleet", "Model", "FM");

            string[,] data = _reader.GetData(_file, "Fleet");
            // The new row lands at index 4, after the four rows GetData keeps, with a value only
            // under Model, and the declared row count goes from 5 to 6.
            Assert.Equal(new[] { "", "", "FM" }, new[] { data[4, 0], data[4, 1], data[4, 2] });
            Assert.Equal("6", TableCount("ExpandedRowCount"));
        }

        [Fact]
        public void InsertIntoExistingRow_FillsTheFirstEmptyCellThenAddsARow()
        {
            // SN3 fills the first row with an empty Serial, which is the Scania row; SN4 fills the
            // empty fifth row, and SN5 needs a new row, so the row count reaches 6.
            _reader.InsertIntoExistingRow(_file, "Fleet", "Serial", "SN3");
            _reader.InsertIntoExistingRow(_file, "Fleet", "Serial", "SN4");
            _reader.InsertIntoExistingRow(_file, "Fleet", "Serial", "SN5");

            Assert.Equal("Scania", _reader.GetRecord(_file, "Fleet", "Serial", "SN3").Values["Make"]);
            Assert.Equal(new[] { "Serial", "SN1", "SN2", "SN3", "SN4", "SN5" }, _reader.GetColumnData(_file, "Fleet", "Serial"));
            Assert.Equal("6", TableCount("ExpandedRowCount"));
        }

        [Fact]
        public void MissingFilesColumnsAndSerialsAreRefused()
        {
            string missing = _file + ".missing";

            // A missing file throws FileNotFoundException for reads and writes alike, while an
            // unknown column or a serial that no row holds throws ArgumentOutOfRangeException.
            Assert.Throws<FileNotFoundException>(() => _reader.GetWorksheets(missing));
            Assert.Throws<FileNotFoundException>(() => _reader.AddColumn(missing, "Fleet", "Owner"));
            Assert.Throws<ArgumentOutOfRangeException>(() => _reader.AddRow(_file, "Fleet", "Owner", "SN9"));
            Assert.Throws<ArgumentOutOfRangeException>(() => _reader.GetRecord(_file, "Fleet", "Serial", "SN9"));
        }
    }
}
