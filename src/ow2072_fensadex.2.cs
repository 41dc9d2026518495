#pragma warning disable 1591

using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Sp.Agent;
using Sp.Agent.Core.Execution;
using Sp.Agent.Local.Core.Stores;

internal abstract partial class ow2072_fensadex
{
    [CompilerGenerated]private sealed class  ov2072_fensadex
    {
        public ow2072_fensadex pyh;
        public Iq2072_fensadex pyi;
        public byte[] pyj;

        internal void khw()
        {
            // FileShare.ReadWrite lets the file be read while another handle is writing it. The
            // 51-byte buffer is only a hint to FileStream. FileMode.Open throws
            // FileNotFoundException if the licence file does not exist yet.
            using (var fileStream = new FileStream(pyh.GetProbeFilePath(pyi), FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 51))
            {
                // The whole stream is copied into memory, so the caller gets the full file
                // contents in pyj.
                pyj = StreamExtensions.ToByteArray(fileStream);
            }
        }
    }
}

internal abstract partial class ow2072_fensadex
{
    [CompilerGenerated]private sealed class op2072_fensadex
    {
        public ow2072_fensadex ntf;
        public Iq2072_fensadex ntg;

        /// <summary>
        /// Creates an empty file, or truncates an existing one to zero length. The handle is
        /// released at once so later opens are not blocked.
        /// </summary>
        internal void iqg() => File.Create(ntf.GetProbeFilePath(ntg)).Dispose();
    }
    
    [CompilerGenerated]private sealed class lE2072_fensadex
    {
        public ow2072_fensadex hln;
        public Iq2072_fensadex hlo;

        internal void rhq() => File.Create(hln.GetProbeFilePath(hlo)).Dispose();
    }

    [CompilerGenerated]private sealed class lB2072_fensadex
    {
        public ow2072_fensadex aww;
        public Iq2072_fensadex awx;
        public byte[] awy;

        internal void wxw()
        {
            // FileMode.Open requires the file to exist already, so a create step must come first.
            using (var fileStream = new FileStream(aww.GetProbeFilePath(awx), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 51))
            {
                // Writing starts at offset zero. The file is not truncated, so if the new data is
                // shorter than the old, the old trailing bytes remain.
                fileStream.Position = 0;
                fileStream.Write(awy, 0, awy.Count());
                // Flush pushes the buffered bytes to the file before the stream is closed.
                fileStream.Flush();
            }
        }
    }
}

#pragma warning restore 1591
