/*
 * Loads a SpreadsheetML workbook lazily from a path and hands out its worksheets. All worksheets
 * share one XDocument, so edits made through any sheet are what Save writes. Read opens the file
 * for reading while still letting other processes read and write it, and closes the file as soon
 * as it is parsed. ExclusiveReadWrite opens the file with no sharing at the first access to the
 * document and keeps that stream until Dispose, so Save rewrites the same locked file; callers
 * must dispose the workbook to release the lock.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Garteno.FleetData.Workbook;
using System.Collections.Generic;

namespace Garteno.FleetData.Xlml
{
    internal class XlmlWorkbook:IWorkbook, IDisposable
    {
        /// <summary>
        /// The SpreadsheetML namespace; every element and attribute name used here is qualified
        /// with it.
        /// </summary>
        internal static XNamespace Namespace=XNamespace.Get("urn:schemas-microsoft-com:office:spreadsheet");

        internal static XlmlWorkbook Read(string path)
        {
            // Checks only that the path exists; the file is not opened until the document is first
            // needed.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException();
            }
            return new XlmlWorkbook(path,false);
        }
        internal static XlmlWorkbook ExclusiveReadWrite(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException();
            }
            return new XlmlWorkbook(path,true);
        }
        protected virtual string WorkbookPath
        {
            get { return _path; }
            set { _path = value; }
        }
        protected XlmlWorkbook(string path, bool exclusive)
        {
            _exclusiveReadWrite = exclusive;
            WorkbookPath = path;
        }

        private Stream OpenFile()
        {
            // If this was opened in an exclusive context, than open it in
            // exclusive mode:
            if (_exclusiveReadWrite)
            {
                return File.Open(_path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            else
            {
                return File.Open(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
        }

        private string _path;
        private XDocument _document = null;
        private Stream _lockedFile = null;
        protected virtual XDocument XlmlDocument
        {
            get
            {
                if (_document == null)
                {
                    if (_exclusiveReadWrite)
                    {
                        // Held open until Dispose, so that no other writer comes between loading and saving:
                        _lockedFile = OpenFile();
                        _document = XDocument.Load(_lockedFile);
                    }
                    else
                    {
                        // The stream is closed right after loading, so a read-only workbook holds
                        // no file handle.
                        using (var fileStream = OpenFile())
                        {
                            _document = XDocument.Load(fileStream);
                        }
                    }
                }
                return _document;
            }
            set { _document = value; }
        }

        private XElement _workbookElement = null;
        protected XElement WorkbookElement
        {
            get
            {
                if (_workbookElement == null)
                {
                    // Null when the root element is not a Workbook element, and Worksheets then
                    // throws.
                    _workbookElement = XlmlDocument.Element(Namespace + "Workbook");
                }
                return _workbookElement;
            }

            set { _workbookElement = value; }
        }

        private Dictionary<string, IWorksheet> _worksheets = null;
        public Dictionary<string,IWorksheet> Worksheets
        {
            get
            {
                if (_worksheets == null)
                {
                    // Sheets are keyed by ss:Name. A missing Name attribute throws
                    // NullReferenceException, and a repeated name makes Dictionary.Add throw.
                    var worksheets = this.WorkbookElement.Elements(Namespace + "Worksheet");
                    this._worksheets = new Dictionary<string, IWorksheet>();
                    foreach (var worksheetNode in worksheets)
                    {
                        var worksheetName = worksheetNode.Attribute(Namespace + "Name").Value;
                        this._worksheets.Add(worksheetName, new XlmlWorksheet(this.XlmlDocument, worksheetNode));
                    }
                }
                return this._worksheets;
            }
        }

        private bool _exclusiveReadWrite;

        public void Save()
        {
            // Loading an exclusive workbook opens _lockedFile, so load before looking at it:
            XDocument document = XlmlDocument;
            if (_lockedFile == null)
            {
                document.Save(WorkbookPath);
                return;
            }
            // Truncates first because the new XML may be shorter than the old. SetLength also
            // pulls the position back within the new length, so writing starts at the beginning.
            _lockedFile.SetLength(0);
            document.Save(_lockedFile);
            _lockedFile.Flush();
        }

        public void Dispose()
        {
            // Clearing the field makes a second Dispose do nothing; after disposal, Save writes
            // through the path instead.
            if (_lockedFile != null)
            {
                _lockedFile.Dispose();
                _lockedFile = null;
            }
        }
    }
}
