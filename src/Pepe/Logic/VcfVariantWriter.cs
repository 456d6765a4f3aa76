/*
 * Writes VCF output to a ".tmp" file beside the target, copying the given header lines and
 * inserting filter and format definitions among them. On Dispose the temp file replaces the target
 * if Complete was called, or is deleted otherwise.
 */
using System.Collections.Generic;
using System.IO;

using Pepe.Interfaces;

using SequencingFiles;

namespace Pepe.Logic
{
    /// <summary>
    /// VariantWriter for VCF files
    /// </summary>
    public class VcfVariantWriter : IVcfWriter
    {
        private StreamWriter _writer;
        private readonly string _outputFilePath;
        private readonly string _tmpFilePath;
        private bool _isComplete;

        public VcfVariantWriter(string outputFile, int qscoreThreshold, List<string> headerLines = null)
        {
            _outputFilePath = outputFile;
            _tmpFilePath = _outputFilePath + ".tmp";

            var dir = Path.GetDirectoryName(_tmpFilePath);
            // A bare file name has an empty directory part and needs no creation.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            _writer = new StreamWriter(_tmpFilePath);
            string lastHeaderLine = string.Empty;
            if (headerLines != null)
            {
                bool isLqAdded = false;
                bool isAqAdded = false;
                foreach (string headerLine in headerLines)
                {
                    string headerLineUpper = headerLine.ToUpper();
                    // Runs before the current line is written, so the LowAQ and LowSupport
                    // definitions go right after the first run of ##FILTER lines; a header with no
                    // ##FILTER line, or one ending with them, gets none.
                    if (!isLqAdded && lastHeaderLine.StartsWith("##FILTER") && !headerLineUpper.StartsWith("##FILTER"))
                    {
                        _writer.WriteLine("##FILTER=<ID=LowAQ,Description=\"Variant artifact adjusted quality score less than {0}\">", qscoreThreshold);
                        _writer.WriteLine("##FILTER=<ID=LowSupport,Description=\"Variant is supported by too few fragments\">");
                        isLqAdded = true;
                    }
                    // The AQ definition likewise goes after the first run of ##FORMAT lines.
                    if (!isAqAdded && lastHeaderLine.StartsWith("##FORMAT") && !headerLineUpper.StartsWith("##FORMAT"))
                    {
                        _writer.WriteLine("##FORMAT=<ID=AQ,Number=1,Type=Float,Description=\"Variant artifact adjusted quality score\">");
                        isAqAdded = true;
                    }
                    // Carriage returns become spaces and are trimmed away, so CRLF header lines
                    // are written without a stray CR.
                    _writer.WriteLine(headerLine.Replace('\r', ' ').Trim());
                    lastHeaderLine = headerLineUpper;
                }
            }
        }

        public void Write(VcfVariant variant)
        {
            _writer.WriteLine(variant);
        }

        public void Complete()
        {
            _isComplete = true;
        }

        public void Dispose()
        {
            if (_writer != null)
            {
                _writer.Close();
                _writer.Dispose();
                _writer = null;

                if (!_isComplete)
                {
                    File.Delete(_tmpFilePath);
                    return;
                }

                // An existing output file is removed first, then the temp file is renamed onto its
                // path.
                if (File.Exists(_outputFilePath))
                {
                    File.Delete(_outputFilePath);
                }
                File.Move(_tmpFilePath, _outputFilePath);
            }
        }
    }
}
