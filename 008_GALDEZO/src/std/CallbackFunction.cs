namespace std
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Fixed 40-byte native layout. Destroy hands the same memory to css as a CallbackFuncClass
    /// pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=40), NativeCppClass, UnsafeValueType]
    internal struct CallbackFunction
    {
        [SpecialName]
        public static unsafe void Destroy(CallbackFunction* instance)
        {
            Module1.css((CallbackFuncClass*) instance);
        }
    }
}
