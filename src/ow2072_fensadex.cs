#pragma warning disable 1591

using Sp.Agent;
using Sp.Agent.Core.Execution;
using Sp.Agent.Local.Core.Stores;
using System;
using System.IO;
using System.Runtime.CompilerServices;

internal abstract partial class ow2072_fensadex
{
        [CompilerGenerated]
    private sealed class on2072_fensadex
    {
        public String lqg;
        /// <summary>
        /// File.Delete does not throw when the file is already gone, so a repeated delete is
        /// harmless.
        /// </summary>
        internal void yfb() => File.Delete(lqg);
    }
}

#pragma warning restore 1591
