// Namespaces that PermutationVersion.cs imports; none of their types is used there.
namespace Sp.Agent.Local.Core.Features
{
}

namespace Sp.Agent.Local.Core.Settings
{
}
