using System;
using System.Collections.Generic;
using System.IO;

namespace SequencingFiles
{
    /// <summary>
    /// Reads a VCF file: its header lines at construction, then one data line per call to GetNextVariant
    /// </summary>
    public class VcfReader : IDisposable
    {
        private readonly bool _requireGenotypes;
        private StreamReader _reader;
        private string _nextLine;

        public List<string> HeaderLines { get; private set; }

        /// <param name="requireGenotypes">A data line without a sample column is an error</param>
        /// <param name="skipHeader">The header lines are passed over and not kept in HeaderLines</param>
        public VcfReader(string fileName, bool requireGenotypes, bool skipHeader)
        {
            _requireGenotypes = requireGenotypes;
            _reader = new StreamReader(fileName);
            HeaderLines = new List<string>();

            // The first non-header line stays in _nextLine, and GetNextVariant starts from it
            // instead of reading a new line.
            while ((_nextLine = _reader.ReadLine()) != null && _nextLine.StartsWith("#"))
            {
                if (!skipHeader)
                {
                    HeaderLines.Add(_nextLine);
                }
            }
        }

        /// <summary>
        /// Fills the variant from the next data line; false at the end of the file
        /// </summary>
        public bool GetNextVariant(VcfVariant variant)
        {
            // Blank or whitespace-only lines are skipped anywhere, including straight after the
            // header.
            while (_nextLine != null && _nextLine.Trim().Length == 0)
            {
                _nextLine = _reader.ReadLine();
            }

            if (_nextLine == null)
            {
                return false;
            }

            variant.Parse(_nextLine, _requireGenotypes);
            // The next line is read only after Parse succeeds, so a parse error leaves _nextLine
            // on the bad line.
            _nextLine = _reader.ReadLine();
            return true;
        }

        public void Dispose()
        {
            // A second call does nothing.
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
        }
    }
}
