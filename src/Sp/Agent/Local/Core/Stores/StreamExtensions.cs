using System.IO;
using System.Runtime.CompilerServices;
using Sp.Agent.Core.Execution;

namespace Sp.Agent.Local.Core.Stores
{
    /// <summary>
    /// Provides extension methods for streams.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the contents of the stream into a byte array.
        /// </summary>
        /// <param name="stream">The stream to read.</param>
        /// <returns>The contents of the stream.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ToByteArray(this Stream stream)
        {
            // Runs through the execution runtime; whether the stream is read from its current
            // position or rewound is decided there.
            return (byte[]) PermutedExecutionServices.ExecuteMethod(null, "f78aa98a2b0340bca5841170da345fad", "6B2BA02B5062A221BFA5234C923875ED", new object[] { stream }, null, null);
        }
    }
}
