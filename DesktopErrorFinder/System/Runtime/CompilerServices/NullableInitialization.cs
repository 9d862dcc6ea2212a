/*
 * Declares NullableAttribute and NullableContextAttribute locally so nullable reference type
 * annotations can be recorded in metadata. The CS0436 suppression silences the warning raised when
 * a referenced assembly also defines these names; in that case the local definitions are the ones
 * used.
 */
#pragma warning disable CS0436

namespace System.Runtime.CompilerServices
{
    using System;

    [AttributeUsage(
        AttributeTargets.Class
            | AttributeTargets.Property
            | AttributeTargets.Field
            | AttributeTargets.Event
            | AttributeTargets.Parameter
            | AttributeTargets.ReturnValue
            | AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false
    )]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// Holds one flag per type position. The single-byte constructor wraps its value in a
        /// one-element array, e.g. 2 becomes [2].
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte b)
        {
            this.NullableFlags = new[] { b };
        }

        public NullableAttribute(byte[] b)
        {
            // Stores the caller's array reference as given, without copying it.
            this.NullableFlags = b;
        }
    }
}

#pragma warning restore CS0436

#pragma warning disable CS0436
namespace System.Runtime.CompilerServices
{
    using System;

    [AttributeUsage(
        AttributeTargets.Class
            | AttributeTargets.Struct
            | AttributeTargets.Delegate
            | AttributeTargets.Method
            | AttributeTargets.Interface,
        AllowMultiple = false,
        Inherited = false
    )]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// A single flag applied to everything inside the annotated type or method.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte b)
        {
            this.Flag = b;
        }
    }
}

#pragma warning restore CS0436
