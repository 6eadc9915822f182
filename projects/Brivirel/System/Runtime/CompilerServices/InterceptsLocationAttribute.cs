namespace System.Runtime.CompilerServices
{
    /// <summary>Marks a method as intercepting the call site encoded in <c>data</c>.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class InterceptsLocationAttribute : Attribute
    {
        /// <summary>
        /// The arguments only need to be accepted so that the attribute compiles; nothing stores
        /// them.
        /// </summary>
        public InterceptsLocationAttribute(int version, string data)
        {
        }
    }
}
