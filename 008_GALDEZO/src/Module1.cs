/*
 * Reads and writes native object layouts through raw pointers and fixed word offsets, and declares
 * the native runtime functions those helpers call. The string-shaped helpers share one rule: when
 * the word at offset 20 is at least 16, the first word holds the address of the characters; below
 * 16, the characters sit inline from offset 0. The ds, er and es handles keep an object word at
 * offset 0 and a reference block at offset 4. The Init methods zero them, Swap and Move exchange
 * or transfer the words, and the Release methods pass only a nonzero block to ReleaseRefCount, so
 * a zeroed handle releases nothing. Vector-shaped and buffer-shaped helpers get size and emptiness
 * from a start word and an end word. Several destroy and iterator hooks have empty bodies, so
 * calling them changes nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using std;
using galdezo.mfa.adapter;
using GALDEZO.MFA.Adapter;

internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these static fields at one address for the field's whole
    /// lifetime, so native code can hold a pointer to it without it moving.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static CrtImplementationDetails.Progress initProgressA;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int initStateA;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static CrtImplementationDetails.Progress initProgressB;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int initStateB;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static CrtImplementationDetails.Progress initProgressC;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool initFlag;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static CrtImplementationDetails.Progress initProgressD;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* exitListLock;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int exitListState;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// This is Windows pointer decoding, which reverses EncodePointer within the same process, so a
    /// value must be encoded before it is decoded. The reliability contract lets it run inside a
    /// constrained execution region without corrupting state.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [SecurityCritical]
    public static extern unsafe void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Counterpart of DecodePointer: the encoded value is meaningful only when it is passed back
    /// through DecodePointer in the same process.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    /// <summary>
    /// Declared with MethodImplOptions.Unmanaged and no DllImport, so the body is native code in
    /// the same image and the call goes straight to it. PreserveSig passes the signature through
    /// unchanged.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void NativeDmOperation(GALDEZO.MFA.Adapter.d.__l3.dm* p0, int p1);

    /// <summary>
    /// Splits the C-string path in p0 into drive, directory, file name and extension, each written
    /// to a buffer followed by its capacity, and returns zero on success. SetLastError asks the
    /// runtime to capture the last Win32 error after the call.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _splitpath_s(sbyte* p0, sbyte* p1, uint p2, sbyte* p3, uint p4, sbyte* p5, uint p6, sbyte* p7, uint p8);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrDestroy(void* p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.ds* NativeSharedPtrOperation(std.ds* p0);

    /// <summary>
    /// Native sized delete, which takes the block and its size in bytes; DeleteActionHandler passes
    /// 12.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, uint p1);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void NativeMessageOperation(sbyte* p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(uint p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    /// <summary>
    /// This byte copy handles overlapping source and destination. MoveChars relies on that, so
    /// characters may be shifted within one string.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void NativeSizedOperation(void* p0, uint p1);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

    /// <summary>
    /// ThisCall passes p0 as the object the native member works on, which is why each ThisCall
    /// import in this class takes a native object pointer as its first argument.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _Cvtvec* GetConversionVector(std._Locinfo* p0, _Cvtvec* p1);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* GetLocaleTableA(std._Locinfo* p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* GetLocaleTableB(std._Locinfo* p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetLocaleIdIndex(std.locale.id* p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void AddLocaleFacet(std.locale._Locimp* p0, std.locale.facet* p1, uint p2);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ConvertCharacters(std.dc* p0, _Mbstatet* p1, char* p2, char* p3, char** p4, sbyte* p5, sbyte* p6, sbyte** p7);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.dc* ConstructConverter(std.dc* p0, uint p1);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestructConverter(std.dc* p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.ee* ConstructWithMessage(std.ee* p0, sbyte* p1);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void NativeFailure();

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.locale._Locimp* InitLocale([MarshalAs(UnmanagedType.U1)] bool p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.locale._Locimp* NativeLocaleOperation(std.locale._Locimp* p0);

    /// <summary>
    /// Allocates p0 elements of p1 bytes each, zero-filled, and returns null if the memory cannot
    /// be allocated.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* calloc(uint p0, uint p1);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _Mbrtowc(char* p0, sbyte* p1, uint p2, _Mbstatet* p3, _Cvtvec* p4);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.oa* NativeOaOperation(std.oa* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void NativeZaOperation(GALDEZO.MFA.Adapter.e.__l2.za* p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// Runs the runtime's exit-time cleanup without ending the process.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// This placement form returns _Where unchanged and ignores _Size. No memory is allocated, so
    /// the caller must already own a block large enough at _Where.
    /// </summary>
    internal static unsafe void* @new ( uint _Size , void* _Where )
    {
        return _Where ;
    }
    /// <summary>
    /// Runs the native destroy routine on the exception_ptr at s; this method frees no storage of
    /// its own.
    /// </summary>
    internal static unsafe void DestroyExceptionPtr( std.exception_ptr* s )
    {
        __ExceptionPtrDestroy(s);
    }
    /// <summary>
    /// Copies _Rhs into s through the native copy, then returns s so that assignments can be
    /// chained.
    /// </summary>
    internal static unsafe std.exception_ptr* AssignExceptionPtr( std.exception_ptr* s , std.exception_ptr* _Rhs )
    {
        __ExceptionPtrCopy(s, _Rhs);
        return s ;
    }
    /// <summary>
    /// Returns int.MaxValue, 2147483647, as the upper bound.
    /// </summary>
    internal static int MaxValue()
    {
        return int.MaxValue ;
    }
    /// <summary>
    /// Counts the bytes before the first zero byte. The first byte is tested before the loop, so an
    /// empty string returns 0 at once. For "abc", _Next stops at _First + 3 and the result is 3.
    /// The scan has no other limit, so the terminator must exist.
    /// </summary>
    internal static unsafe uint StringLength( sbyte* _First )
    {
        sbyte* _Next = _First;
        if ( *_First != 0 )
        {
            do
            {
                _Next = _Next + 1;
            }
            while ( *_Next != 0 );
        }
        // The distance is taken from the two addresses cast to int, which gives the byte count
        // between start and terminator.
        return ( uint )( ( int )( long )_Next - ( int )( long )_First );
    }
    /// <summary>
    /// Copies _Count bytes from _First2 to _First1 through memmove, so the ranges may overlap; it
    /// returns _First1.
    /// </summary>
    internal static unsafe sbyte* MoveChars( sbyte* _First1 , sbyte* _First2 , uint _Count )
    {
        return (sbyte*)memmove(_First1, _First2, _Count);
    }
    internal static unsafe void AssignChar( sbyte* _Left , sbyte* _Right )
    {
      *_Left = *_Right;
    }
    /// <summary>
    /// Both this method and AdoptIterator below have empty bodies, so calling either has no effect
    /// on the objects passed in.
    /// </summary>
    internal static unsafe void OrphanAll( std._Container_base0* _This )
    {
    }
    internal static unsafe void AdoptIterator( std._Iterator_base0* _This , void* _Ok )
    {
    }
    /// <summary>
    /// Sets the first word of _This to zero without reading _Right, so the assigned object starts
    /// with a zero first word whatever _Right held. It returns _This for chaining.
    /// </summary>
    internal static unsafe std._Container_base12* AssignContainer( std._Container_base12* _This , std._Container_base12* _Right )
    {
        *(int*)_This = 0;
        return _This;
    }
    /// <summary>
    /// Copies the parent's first word into the iterator's first word. With a null parent, the
    /// iterator is left exactly as it was.
    /// </summary>
    internal static unsafe void AdoptContainer( std._Iterator_base12* _This , std._Container_base12* _Parent )
    {
        if ( _Parent != null )
        {
            *(int*)_This = *(int*)_Parent;
        }
    }
    /// <summary>
    /// Identity mapping: a count of 10 in gives 10 out.
    /// </summary>
    internal static uint CountToUnits( uint _Count )
    {
        return _Count ;
    }
    internal static unsafe void* Allocate( uint _Bytes )
    {
        return @new ( _Bytes );
    }
    /// <summary>
    /// Identity: the length is returned unchanged.
    /// </summary>
    internal static uint LengthOf( uint _Len )
    {
        return _Len ;
    }
    /// <summary>
    /// Returns s without reading A_0, so this assignment copies nothing.
    /// </summary>
    internal static unsafe std.di* AssignDi( std.di* s , std.di* A_0 )
    {
        return s ;
    }
    /// <summary>
    /// The exception keeps its message at offset 8, laid out like the strings below. If the word at
    /// offset 28 (8 + 20) is at least 16, the message lives elsewhere and the word at offset 8 is
    /// its address; otherwise the characters are inline at offset 8.
    /// </summary>
    internal static unsafe sbyte* ExceptionMessage( galdezo.fnd.exception* _This )
    {
        sbyte* _Result = (sbyte*)_This + 8;
        // For example, a value of 15 returns the inline bytes at _This + 8, while a value of 31
        // follows the stored address.
        if ( 16u <= *(uint*)((int)_Result + 20) )
        {
            _Result = (sbyte*)*(int*)_Result;
        }
        return _Result ;
    }
    /// <summary>
    /// Reads the unsigned 32-bit word at offset 4 of the exception.
    /// </summary>
    internal static unsafe uint ExceptionCode( galdezo.fnd.exception* _This )
    {
        return *(uint*)((int)_This + 4) ;
    }
    /// <summary>
    /// Size is the word at offset 8 minus the word at offset 4, both taken as addresses: begin
    /// 0x1000 and end 0x1010 give 16. The subtraction is unsigned, so the end word must not be
    /// below the begin word.
    /// </summary>
    internal static unsafe uint BufferSize( galdezo.fnd.Buffer* _This )
    {
        return *(uint*)((int)_This + 4 + 4) - *(uint*)((int)_This + 4);
    }
    /// <summary>
    /// True when the words at offsets 4 and 8 are equal, which is exactly when BufferSize returns
    /// 0.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BufferEmpty( galdezo.fnd.Buffer* _This )
    {
        return *(uint*)((int)_This + 4) == *(uint*)((int)_This + 4 + 4) ;
    }
    /// <summary>
    /// Reinterprets the pointer as std.dn and hands it to axn, the same call DestroyDn makes.
    /// </summary>
    internal static unsafe void DestroyDl( std.dl* _Other )
    {
        axn((std.dn*)_Other);
    }
    /// <summary>
    /// The object is 12 bytes, matching the size passed to delete. A nonzero word at offset 8 is
    /// handed to ReleaseRefCount first; a zero word skips that step. Bit 0 of _Flags then decides
    /// whether the object's own memory is freed: _Flags = 1 releases and frees, while _Flags = 0
    /// only releases.
    /// </summary>
    internal static unsafe void* DeleteActionHandler( galdezo.mfa.adapter.ActionHandler* _This , uint _Flags )
    {
        uint refBlock = *(uint*) ( ( int )_This + 4 + 4 );
        if ( refBlock != 0 )
        {
            ReleaseRefCount(refBlock);
        }
        if ( ( _Flags & 1 ) != 0 )
        {
            delete(_This, 12u);
        }
        return _This ;
    }
    /// <summary>
    /// Runs the same release step as DeleteActionHandler but leaves the object's memory in place,
    /// so the caller keeps ownership of the storage.
    /// </summary>
    internal static unsafe void DestroyActionHandler( galdezo.mfa.adapter.ActionHandler* _This )
    {
        uint refBlock = *(uint*) ( ( int )_This + 4 + 4 );
        if ( refBlock != 0 )
        {
            ReleaseRefCount(refBlock);
        }
    }
    internal static unsafe void DestroyDn( std.dn* _This )
    {
        axn(_This);
    }
    /// <summary>
    /// The word at offset 4 is released only when nonzero, so a handle whose second word is zero
    /// releases nothing.
    /// </summary>
    internal static unsafe void ReleaseBk( std.bk* _This )
    {
        uint refBlock = *(uint*) ( ( int )_This + 4 );
        if ( refBlock != 0 )
        {
            ReleaseRefCount(refBlock);
        }
    }
    /// <summary>
    /// Only the second word is read. A handle zeroed by InitSharedPtr or emptied by MoveSharedPtr
    /// therefore releases nothing, and the object word at offset 0 is never passed on.
    /// </summary>
    internal static unsafe void ReleaseSharedPtr( std.ds* _This )
    {
        uint refBlock = *(uint*) ( ( int )_This + 4 );
        if ( refBlock != 0 )
        {
            ReleaseRefCount(refBlock);
        }
    }
    /// <summary>
    /// Zeroes both words, giving a handle that ReleaseSharedPtr and MoveSharedPtr treat as empty.
    /// </summary>
    internal static unsafe std.ds* InitSharedPtr( std.ds* _This )
    {
      *(int*)_This              = 0;
      *(int*)( ( int )_This + 4 ) = 0;
        return _This ;
    }
    /// <summary>
    /// Returns the start address in the first word plus _Pos bytes. _Pos must be below VectorSize
    /// for the result to point into the data.
    /// </summary>
    internal static unsafe sbyte* VectorAt( std.dt* _This , uint _Pos )
    {
        return (sbyte*)( *(int*)_This + (int)_Pos );
    }
    /// <summary>
    /// Same computation as VectorAt, returning the same address.
    /// </summary>
    internal static unsafe sbyte* VectorAtConst( std.dt* _This , uint _Pos )
    {
        return (sbyte*)( *(int*)_This + (int)_Pos );
    }
    /// <summary>
    /// Size in bytes is the end word at offset 4 minus the start word at offset 0: start 0x2000 and
    /// end 0x2005 give 5.
    /// </summary>
    internal static unsafe uint VectorSize( std.dt* _This )
    {
        return (uint)( *(int*)( ( int )_This + 4 ) - *(int*)_This ) ;
    }
    /// <summary>
    /// Compares the start and end words directly; equal words mean VectorSize is 0.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool VectorEmpty( std.dt* _This )
    {
        return *(int*)_This == *(int*)( ( int )_This + 4 ) ;
    }
    /// <summary>
    /// Moves the end word back to the start. The word at offset 8 is untouched and nothing is
    /// freed.
    /// </summary>
    internal static unsafe void VectorClear( std.dt* _This )
    {
      *(int*)( ( int )_This + 4 ) = *(int*)_This ;
    }
    /// <summary>
    /// Stores the owning object in the first word and the current character position in the second,
    /// then returns _This.
    /// </summary>
    internal static unsafe std.v.__l2.bl* InitIterator( std.v.__l2.bl* _This , std.dt* _Pstring , sbyte* _Pchar )
    {
      *(int*)_This              = (int)_Pstring ;
      *(int*)( ( int )_This + 4 ) = (int)_Pchar ;
        return _This ;
    }
    internal static unsafe void DestroyVector( std.dt* _This )
    {
        axx(_This);
    }
    /// <summary>
    /// Zeroes all three words, so VectorSize then gives 0 and VectorEmpty gives true.
    /// </summary>
    internal static unsafe std.dt* InitVector( std.dt* _This )
    {
      *(int*)_This              = 0 ;
      *(int*)( ( int )_This + 4 ) = 0 ;
      *(int*)( ( int )_This + 8 ) = 0 ;
        return _This ;
    }
    /// <summary>
    /// The word at offset 16 is the count that StringEnd adds to the data address; zero means
    /// empty.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool StringEmpty( std.cz* _This )
    {
        return *(uint*)((int)_This + 16) == 0 ;
    }
    /// <summary>
    /// At 16 or more in the word at offset 20, the first word is the address of the characters;
    /// below 16, they are stored inline from offset 0. So a value of 15 returns _This itself, and
    /// 31 returns the stored address.
    /// </summary>
    internal static unsafe sbyte* StringData( std.cz* _This )
    {
        sbyte* _Result = (sbyte*)_This;
        if ( 16u <= *(uint*)((int)_Result + 20) )
        {
            _Result = (sbyte*)*(int*)_Result;
        }
        return _Result ;
    }
    /// <summary>
    /// The end is the data address, chosen by the offset-20 rule, plus the count at offset 16:
    /// inline data at address A with count 5 gives A + 5. Only the first word of _Result is
    /// written.
    /// </summary>
    internal static unsafe std.bf* StringEnd( std.cz* _This , std.bf* _Result )
    {
        sbyte* _Cp = (sbyte*)_This;
        if ( 16u <= *(uint*)((int)_This + 20) )
        {
            _Cp = (sbyte*)*(int*)_This;
        }
      *(int*)_Result = ( int )( *(int*)((int)_This + 16) + ( int )_Cp );
        return _Result ;
    }
    /// <summary>
    /// Writes the data address, chosen by the offset-20 rule, into the first word of _Result and
    /// returns _Result.
    /// </summary>
    internal static unsafe std.bf* StringBegin( std.cz* _This , std.bf* _Result )
    {
        sbyte* _Uc = (sbyte*)_This;
        if ( 16u <= *(uint*)((int)_This + 20) )
        {
            _Uc = (sbyte*)*(int*)_This;
        }
      *(int*)_Result = (int)_Uc ;
        return _Result ;
    }
    /// <summary>
    /// Measures _Ptr up to its zero byte the same way StringLength does, then passes the pointer
    /// and that byte count to ayo, whose result is returned. An empty C string passes a count of 0.
    /// </summary>
    internal static unsafe std.cz* AssignCString( std.cz* _This , sbyte* _Ptr )
    {
        sbyte* _Next = _Ptr;
        if ( *_Ptr != 0 )
        {
            do
            {
                _Next = _Next + 1;
            }
            while ( *_Next != 0 );
        }
        return ayo(_This, _Ptr, ( uint )( ( int )( long )_Next - ( int )( long )_Ptr )) ;
    }
    /// <summary>
    /// Zeroes both words, so ReleaseEr on the result releases nothing.
    /// </summary>
    internal static unsafe std.er* InitEr( std.er* _This )
    {
      *(int*)_This              = 0 ;
      *(int*)( ( int )_This + 4 ) = 0 ;
        return _This ;
    }
    /// <summary>
    /// Zeroes both words, so ReleaseEs on the result releases nothing.
    /// </summary>
    internal static unsafe std.es* InitEs( std.es* _This )
    {
      *(int*)_This              = 0 ;
      *(int*)( ( int )_This + 4 ) = 0 ;
        return _This ;
    }
    /// <summary>
    /// DestroyEw, DestroyFa and DestroyFe all have empty bodies, so calling them releases nothing.
    /// </summary>
    internal static unsafe void DestroyEw( std.ew* _This )
    {
    }
    internal static unsafe void DestroyFa( std.fa* _This )
    {
    }
    internal static unsafe void DestroyFe( std.fe* _This )
    {
    }
    /// <summary>
    /// Only the word at offset 36 is zeroed; every other byte of the object keeps whatever it held.
    /// </summary>
    internal static unsafe std.dn* InitDn( std.dn* _This )
    {
      *(int*)( ( int )_This + 36 ) = 0 ;
        return _This ;
    }
    /// <summary>
    /// Same rule as ReleaseSharedPtr: the word at offset 4 is released only when nonzero.
    /// </summary>
    internal static unsafe void ReleaseEr( std.er* _This )
    {
        uint refBlock = *(uint*) ( ( int )_This + 4 );
        if ( refBlock != 0 )
        {
            ReleaseRefCount(refBlock);
        }
    }
    /// <summary>
    /// Same nonzero check on the word at offset 4 as ReleaseEr.
    /// </summary>
    internal static unsafe void ReleaseEs( std.es* _This )
    {
        uint refBlock = *(uint*) ( ( int )_This + 4 );
        if ( refBlock != 0 )
        {
            ReleaseRefCount(refBlock);
        }
    }
    /// <summary>
    /// Exchanges both words between the two handles without touching any reference count, so
    /// ownership moves with the words. The first word is read as an IActionHandler pointer.
    /// Swapping a handle with itself leaves it unchanged.
    /// </summary>
    internal static unsafe void SwapSharedPtr( std.ds* _This , std.ds* _Other )
    {
        galdezo.mfa.adapter.IActionHandler* _Ty = (galdezo.mfa.adapter.IActionHandler*)*(int*)_This;
      *(int*)_This = *(int*)_Other ;
      *(int*)_Other = (int)_Ty ;
        std._Ref_count_base* _Tz = (std._Ref_count_base*)*(int*)( ( int )_This + 4 );
      *(int*)( ( int )_This + 4 ) = *(int*)( ( int )_Other + 4 ) ;
      *(int*)( ( int )_Other + 4 ) = (int)_Tz ;
    }
    /// <summary>
    /// Copies both words from _Right, then zeroes _Right, so a later ReleaseSharedPtr on it does
    /// nothing and only _This holds the reference. Earlier contents of _This are overwritten
    /// without a release call. Passing the same handle as both arguments leaves it zeroed.
    /// </summary>
    internal static unsafe std.ds* MoveSharedPtr( std.ds* _This , std.ds* _Right )
    {
      *(int*)_This              = *(int*)_Right ;
      *(int*)( ( int )_This + 4 ) = *(int*)( ( int )_Right + 4 ) ;
      *(int*)_Right = 0 ;
      *(int*)( ( int )_Right + 4 ) = 0 ;
        return _This ;
    }
    /// <summary>
    /// Address of the second pointer word, at offset 4; SecondPointerConst returns the same
    /// address.
    /// </summary>
    internal static unsafe sbyte** SecondPointer( std.ff* _This )
    {
        return (sbyte**) ( ( int )_This + 4 );
    }
    internal static unsafe sbyte** SecondPointerConst( std.ff* _This )
    {
        return (sbyte**) ( ( int )_This + 4 );
    }
    /// <summary>
    /// Address of the first pointer word at offset 0, which is _This itself; FirstPointerConst
    /// matches it.
    /// </summary>
    internal static unsafe sbyte** FirstPointer( std.ff* _This )
    {
        return (sbyte**) _This;
    }
    internal static unsafe sbyte** FirstPointerConst( std.ff* _This )
    {
        return (sbyte**) _This;
    }
    /// <summary>
    /// Empty body; calling it has no effect.
    /// </summary>
    internal static unsafe void DestroyFf( std.ff* _This )
    {
    }
    /// <summary>
    /// Zeroes the three words, so FirstPointer and SecondPointer then both refer to null pointers.
    /// </summary>
    internal static unsafe std.ff* InitFf( std.ff* _This )
    {
      *(int*)_This              = 0 ;
      *(int*)( ( int )_This + 4 ) = 0 ;
      *(int*)( ( int )_This + 8 ) = 0 ;
        return _This ;
    }
    /// <summary>
    /// Empty body: no element in the range from _First to _Last is touched.
    /// </summary>
    internal static unsafe void DestroyRange( std.dt* _This, sbyte* _First, sbyte* _Last )
    {
    }
    /// <summary>
    /// Stores only _Parg in the first word; _Pstring is not recorded anywhere.
    /// </summary>
    internal static unsafe std.bf* InitStringIterator( std.bf* _This, sbyte* _Parg, std._Container_base0* _Pstring )
    {
      *(int*)_This = (int)_Parg;
      return _This;
    }
    /// <summary>
    /// Empty body; calling it has no effect.
    /// </summary>
    internal static unsafe void DestroyBuffer( std.fe._Bxty* _This )
    {
    }
    /// <summary>
    /// Applies the same offset-20 test the data accessors use: true for 16 or more, when the first
    /// word holds the address of separate storage.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsLargeString( std.fe* _This )
    {
        return 16u <= *(uint*)((int)_This + 20) ;
    }
    /// <summary>
    /// Uses the offset-20 rule of StringData and returns a byte pointer; WideStringDataConst below
    /// is identical.
    /// </summary>
    internal static unsafe sbyte* WideStringData( std.fe* _This )
    {
        sbyte* _Result = (sbyte*)_This;
        if ( 16u <= *(uint*)((int)_This + 20) )
        {
            _Result = (sbyte*)*(int*)_This;
        }
        return _Result ;
    }
    internal static unsafe sbyte* WideStringDataConst( std.fe* _This )
    {
        sbyte* _Result = (sbyte*)_This;
        if ( 16u <= *(uint*)((int)_This + 20) )
        {
            _Result = (sbyte*)*(int*)_This;
        }
        return _Result ;
    }
}
