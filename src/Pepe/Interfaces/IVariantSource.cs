using SequencingFiles;

namespace Pepe.Interfaces
{
    /// <summary>
    /// Generic variant reader
    /// </summary>
    public interface IVariantSource
    {
        /// <summary>
        /// Returns the next variant, or null once no variants remain.
        /// </summary>
        VcfVariant GetNextVariant();

        void Dispose();
    }
}
