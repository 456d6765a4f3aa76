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
        void Write(VcfVariant variant);
    }
}
