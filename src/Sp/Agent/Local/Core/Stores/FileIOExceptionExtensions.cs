using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Sp.Shared.Core.System;

namespace Sp.Agent.Local.Core.Stores
{
    /// <summary>
    /// Provides extension methods for FileIOException.
    /// </summary>
    public static class FileIOExceptionExtensions
    {
        /// <summary>
        /// Gets a boolean value whether this is a sharing violation.
        /// </summary>
        /// <param name="ex">Instance of FileIOException.</param>
        /// <returns>True, if the exception is a sharing violation.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames")]
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifierContainsTypeName")]
        [SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", MessageId = "ex")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static bool IsSharingViolation(this IOException ex)
        {
            // Matches on the Windows error code ERROR_SHARING_VIOLATION (0x80070020), which holds in
            // any display language, else on the English message text that .NET gives on other
            // systems. Null ex throws NullReferenceException.
            return ex.HResult == unchecked((int) 0x80070020)
                || ex.Message.Contains("it is being used by another process");
        }
    }
}
