namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Local definition of the type the compiler marks init accessors with, for targets whose runtime library
    /// lacks it.
    /// </summary>
    internal static class IsExternalInit { }
}
