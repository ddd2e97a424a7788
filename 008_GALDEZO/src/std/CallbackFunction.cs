namespace std
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Fixed 40-byte native layout. Destroy hands the same memory to css as a yo pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=40), NativeCppClass, UnsafeValueType]
    internal struct yn
    {
        [SpecialName]
        public static unsafe void Destroy(yn* instance)
        {
            Module1.css((yo*) instance);
        }
    }
}
