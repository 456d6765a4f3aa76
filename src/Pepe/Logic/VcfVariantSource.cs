/*
 * Wraps a VCF reader and hands out a single VcfVariant instance that each GetNextVariant call
 * refills, returning null once the reader reports no further record.
 */
using Pepe.Interfaces;

using SequencingFiles;

namespace Pepe.Logic
{
    /// <summary>
    /// VariantSource for VCF files
    /// </summary>
    public class VcfVariantSource : IVariantSource
    {
        private VcfReader _reader;
        /// <summary>
        /// Every call returns this same object, so a caller must finish with one variant before
        /// asking for the next.
        /// </summary>
        private VcfVariant _variant = new VcfVariant();

        public VcfVariantSource(string vcfFile)
        {
            _reader = new VcfReader(vcfFile, true, false);
        }

        public VcfVariant GetNextVariant()
        {
            return _reader.GetNextVariant(_variant) ? _variant : null;
        }

        /// <summary>
        /// Clearing the reader makes repeated Dispose calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
        }
    }
}
