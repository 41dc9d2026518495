using System;
using System.Composition;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Sp.Agent.Core.Execution;
using Sp.Agent.Local.Core.Features;
using Sp.Agent.Local.Core.Settings;
using Sp.Agent.Local.Core.Stores;
namespace Sp.Agent.Local.cf {
  /// <summary>
  /// Carries the same permutation version as the PermutationId export metadata on LocalFileStore.
  /// </summary>
  internal static class PermutationVersion {
    /// <summary>
    /// The suffix of the PermutationId metadata value.
    /// </summary>
    public const string Version = "4.1.2080.28";
  }
}
