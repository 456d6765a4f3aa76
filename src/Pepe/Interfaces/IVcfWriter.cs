using System;

using Pepe.Logic;

using SequencingFiles;

namespace Pepe.Interfaces
{
    /// <summary>
    /// Generic output VCF file writer
    /// </summary>
    public interface IVcfWriter : IDisposable
    {
        /// <summary>
        /// Writes one variant record. Call Complete only after the last write has succeeded.
        /// </summary>
        void Write(VcfVariant variant);

        /// <summary>
        /// Marks the output as finished, so that Dispose puts it in place; without it Dispose discards the output
        /// </summary>
        void Complete();
    }
}
