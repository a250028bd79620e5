/*
 * Holds two size constants, 4096 for buffers and 256 for blocks; the private constructor keeps the
 * class from being instantiated.
 */
using SBUtils;

namespace SBXMLCharsets
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class __Global
    {
        public const int BUFFER_SIZE = 4096;

        internal const int BLOCK_SIZE = 256;

        private __Global() {}
    }
}
