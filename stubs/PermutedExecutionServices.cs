// Stand-in for the execution runtime, which is outside code that this repository doesn't have.
// It decodes nothing and does nothing with the key: it looks the method id up among the bodies
// that the project holds (Sp.Agent.Local.Core.Stores.StoreBodies) and runs that body with the
// instance and the arguments that it is given. An unknown id throws.
using System;
using Sp.Agent.Local.Core.Stores;

namespace Sp.Agent.Core.Execution
{
    /// <summary>
    /// Runs the bodies of the protected members.
    /// </summary>
    internal static class PermutedExecutionServices
    {
        /// <summary>
        /// Runs the body of a method id.
        /// </summary>
        /// <param name="instance">The instance the body runs on; null for a static member.</param>
        /// <param name="methodId">The method id.</param>
        /// <param name="key">The permutation key; unused here.</param>
        /// <param name="args">The arguments of the member.</param>
        /// <param name="genericArguments">Unused here.</param>
        /// <param name="parameterTypes">Unused here.</param>
        /// <returns>The result of the body; null for a member that returns nothing.</returns>
        public static object ExecuteMethod(object instance, string methodId, string key, object[] args, Type[] genericArguments = null, Type[] parameterTypes = null)
        {
            if (!StoreBodies.ById.TryGetValue(methodId, out var body))
            {
                throw new MissingMethodException("No body is known for the method id " + methodId + ".");
            }

            return body(instance, args);
        }
    }
}
