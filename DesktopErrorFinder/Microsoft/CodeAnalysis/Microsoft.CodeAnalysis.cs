/*
 * Marker attribute Roslyn uses to hide embedded types from other assemblies.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : global::System.Attribute { }
}
