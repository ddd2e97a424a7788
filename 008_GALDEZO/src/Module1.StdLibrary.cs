/*
 * Reads and writes the native layouts of standard containers through raw offsets, with every
 * pointer stored as a 32-bit int. Byte vectors, vectors of 24-byte strings and vectors of 68-byte
 * FactorData records share three words at offsets 0, 4 and 8: start, last and end. Size is
 * therefore (last - start) divided by the element size, and capacity uses end instead of last.
 * Strings keep a size at offset 16 and a capacity at offset 20, and their text stays inline until
 * the capacity reaches the heap threshold. Allocations of 4096 bytes or more go to
 * AllocateAligned, and the Buy methods reset a vector before they allocate.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Returns the object itself; _Al is not read.
	/// </summary>
	internal static unsafe std.fi* aye(std.fi* s, std.fi* _Al)
	{
		return s;
	}

	/// <summary>
	/// Reinterprets the same address as the type at its start; no memory is read, and dad does the
	/// same.
	/// </summary>
	internal static unsafe std.fe* ayf(std.ew* s)
	{
		return (std.fe*)s;
	}

	internal static unsafe std.fe* dad(std.ew* s)
	{
		return (std.fe*)s;
	}

	/// <summary>
	/// Same address viewed as the allocator type, as dae also returns.
	/// </summary>
	internal static unsafe std.fi* ayg(std.ew* s)
	{
		return (std.fi*)s;
	}

	internal static unsafe std.fi* dae(std.ew* s)
	{
		return (std.fi*)s;
	}

	/// <summary>
	/// Empty body, so calling it changes no state.
	/// </summary>
	internal static unsafe void ayh(std.ew* s)
	{
	}

	/// <summary>
	/// Empty narrow string: size 0 at offset 16, capacity 15 at offset 20 and a zero first byte.
	/// With capacity 15, readers such as axe take the text from the inline bytes at s.
	/// </summary>
	internal static unsafe void InitEmptyString(std.cz* s)
	{
		*(int*)((ulong)s + 16uL) = 0;
		*(int*)((ulong)s + 20uL) = 15;
		*(sbyte*)s = 0;
	}

	/// <summary>
	/// A fixed int.MaxValue; A_0 is not read.
	/// </summary>
	internal static unsafe uint StringMaxSize(std.cz* A_0)
	{
		return int.MaxValue;
	}

	/// <summary>
	/// Returns a pointer to the larger value, not a copy. When 5 is compared with 5, _Left is
	/// returned.
	/// </summary>
	internal static unsafe uint* MaxOf(uint* _Left, uint* _Right)
	{
		return ((*_Left >= *_Right) ? _Left : _Right);
	}

	/// <summary>
	/// Reads the count at offset 16, which InitEmptyString sets to 0.
	/// </summary>
	internal static unsafe uint StringSize(std.cz* s)
	{
		return (uint)(*(int*)((ulong)s + 16uL));
	}

	/// <summary>
	/// Walks to the zero terminator to get the length, then passes the pointer and count to the
	/// three-argument ayo overload. For "abc" the walk takes three steps, so _Count is 3; an empty
	/// text skips the loop and passes 0.
	/// </summary>
	internal static unsafe std.cz* ayo(std.cz* s, sbyte* _Ptr)
	{
		sbyte* _First = _Ptr;
		if (*_Ptr != 0)
		{
			do
			{
				_First = (sbyte*)((ulong)_First + 1uL);
			}
			while (*_First != 0);
		}
		uint _Count = (uint)(_First - _Ptr);
		return ayo(s, _Ptr, _Count);
	}

	internal static unsafe sbyte* ayr(std.fi* s, uint _Count)
	{
		return (sbyte*)((_Count >= 4096u) ? AllocateAligned(_Count) : ((_Count == 0) ? null : @new(_Count)));
	}

	internal static unsafe void* ayt(std.dn* s)
	{
		return s;
	}

	/// <summary>
	/// Stores _Ptr as a 32-bit int at offset 36; ayv reads it back, and ayw and ayx test it.
	/// </summary>
	internal static unsafe void ayu(std.dn* s, std.fl* _Ptr)
	{
		*(int*)((ulong)s + 36uL) = (int)_Ptr;
	}

	internal static unsafe std.fl* ayv(std.dn* s)
	{
		return *(std.fl**)((ulong)s + 36uL);
	}

	/// <summary>
	/// True when the word at offset 36 holds the address of s itself.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ayw(std.dn* s)
	{
		return *(int*)((ulong)s + 36uL) == (int)s;
	}

	/// <summary>
	/// True when the word at offset 36 is zero.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ayx(std.dn* s)
	{
		return *(int*)((ulong)s + 36uL) == 0;
	}

	/// <summary>
	/// Swaps two handler/ref-count pairs field by field: the IActionHandler pointer at offset 0 and
	/// the _Ref_count_base pointer at offset 4. No count changes, because each count moves together
	/// with its pointer.
	/// </summary>
	internal static unsafe void ayy(std.es* s, std.es* _Right)
	{
		galdezo.mfa.adapter.IActionHandler* argument = *(galdezo.mfa.adapter.IActionHandler**)s;
		*(galdezo.mfa.adapter.IActionHandler**)s = *(galdezo.mfa.adapter.IActionHandler**)_Right;
		*(galdezo.mfa.adapter.IActionHandler**)_Right = argument;
		std._Ref_count_base* argument_0 = *(std._Ref_count_base**)((ulong)s + 4uL);
		*(std._Ref_count_base**)((ulong)s + 4uL) = *(std._Ref_count_base**)((ulong)_Right + 4uL);
		*(std._Ref_count_base**)((ulong)_Right + 4uL) = argument_0;
	}

	/// <summary>
	/// Address of the word at offset 8; dag returns the same address.
	/// </summary>
	internal static unsafe sbyte** ayz(std.ff* s)
	{
		return (sbyte**)((ulong)s + 8uL);
	}

	internal static unsafe std.fm* aza(std.ff* s)
	{
		return (std.fm*)s;
	}

	internal static unsafe std.fm* dah(std.ff* s)
	{
		return (std.fm*)s;
	}

	internal static unsafe std.fi* azb(std.ff* s)
	{
		return (std.fi*)s;
	}

	/// <summary>
	/// End minus start, in bytes; one-byte elements need no division.
	/// </summary>
	internal static unsafe uint VectorCapacity(std.dt* s)
	{
		return (uint)(*(int*)((ulong)s + 8uL) - *(int*)s);
	}

	internal static unsafe std.fe* azd(std.fa* s)
	{
		return (std.fe*)s;
	}

	internal static unsafe std.fe* daj(std.fa* s)
	{
		return (std.fe*)s;
	}

	internal static unsafe std.fi* aze(std.fa* s)
	{
		return (std.fi*)s;
	}

	internal static unsafe std.fi* dak(std.fa* s)
	{
		return (std.fi*)s;
	}

	/// <summary>
	/// A_0 is not read; the limit is the full uint range.
	/// </summary>
	internal static unsafe uint CharAllocatorMaxSize(std.fi* A_0)
	{
		return uint.MaxValue;
	}

	internal static unsafe void* daf(std.dn* s)
	{
		return s;
	}

	internal static unsafe std.fm* azg(std.fs* s)
	{
		return (std.fm*)s;
	}

	internal static unsafe std.fm* dal(std.fs* s)
	{
		return (std.fm*)s;
	}

	internal static unsafe std.fi* azh(std.fs* s)
	{
		return (std.fi*)s;
	}

	internal static unsafe sbyte** dag(std.ff* s)
	{
		return (sbyte**)((ulong)s + 8uL);
	}

	/// <summary>
	/// Returns a pointer to the smaller value; on a tie *_Right &gt;= *_Left holds, so _Left is
	/// returned.
	/// </summary>
	internal static unsafe uint* MinOf(uint* _Left, uint* _Right)
	{
		return ((*_Right >= *_Left) ? _Left : _Right);
	}

	internal static unsafe void azj(sbyte** _First, sbyte** _Last)
	{
	}

	/// <summary>
	/// The default forward_iterator_tag selects which bbb overload runs.
	/// </summary>
	internal static unsafe void azk(std.dt* s, sbyte* _First, sbyte* _Last)
	{
		std.forward_iterator_tag argument = default(std.forward_iterator_tag);
		bbb(s, _First, _Last, argument);
	}

	internal static unsafe sbyte* azm(std.bf* _It)
	{
		return *(sbyte**)_It;
	}

	/// <summary>
	/// Sign-extends the int at _Val into the 64-bit slot at s, so -3 stays -3.
	/// </summary>
	internal static unsafe std.chrono.bj* azn(std.chrono.bj* s, int* _Val)
	{
		*(long*)s = *_Val;
		return s;
	}

	/// <summary>
	/// Reads the handler at offset 0 and leaves the count at offset 4 alone.
	/// </summary>
	internal static unsafe galdezo.mfa.adapter.IActionHandler* azo(std.ds* s)
	{
		return *(galdezo.mfa.adapter.IActionHandler**)s;
	}

	internal static unsafe std.ds* azr(std.ds* _Arg)
	{
		return _Arg;
	}

	internal static unsafe sbyte* azt(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe std.fe* azu(std.fe* _Val)
	{
		return _Val;
	}

	internal static unsafe sbyte* azv(sbyte* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Moves a handler/ref-count pair: both words are copied from _Right and then zeroed there, so
	/// s alone holds the count. The old words of s are overwritten without being released.
	/// </summary>
	internal static unsafe void azx(std.es* s, std.es* _Right)
	{
		*(int*)s = *(int*)_Right;
		*(int*)((ulong)s + 4uL) = *(int*)((ulong)_Right + 4uL);
		*(int*)_Right = 0;
		*(int*)((ulong)_Right + 4uL) = 0;
	}

	/// <summary>
	/// Zeroes start, last and end; A_0 only selects this overload. bam, bfp and bfv zero their
	/// three words the same way.
	/// </summary>
	internal static unsafe std.fs* azy(std.fs* s, std._Zero_then_variadic_args_t A_0)
	{
		*(int*)s = 0;
		*(int*)((ulong)s + 4uL) = 0;
		*(int*)((ulong)s + 8uL) = 0;
		return s;
	}

	internal static unsafe void azz(sbyte* _First, sbyte* _Last, std.fi* _Al)
	{
	}

	internal static unsafe sbyte** bac(sbyte** _Val)
	{
		return _Val;
	}

	internal static unsafe void bad(std.fi* A_0, sbyte** _Ptr)
	{
	}

	/// <summary>
	/// Copies the 32-bit pointer value stored at s into _Ptr; A_0 is not read.
	/// </summary>
	internal static unsafe void baf(std.fi* A_0, sbyte** _Ptr, sbyte** s)
	{
		*(int*)_Ptr = *(int*)s;
	}

	internal static unsafe void* AllocateBytes(uint _Bytes)
	{
		return (_Bytes >= 4096) ? AllocateAligned(_Bytes) : ((_Bytes == 0) ? null : @new(_Bytes));
	}

	internal static unsafe void bai(galdezo.mfa.adapter.IActionHandler** _Left, galdezo.mfa.adapter.IActionHandler** _Right)
	{
		galdezo.mfa.adapter.IActionHandler* argument = *_Left;
		*_Left = *_Right;
		*_Right = argument;
	}

	internal static unsafe void baj(std._Ref_count_base** _Left, std._Ref_count_base** _Right)
	{
		std._Ref_count_base* argument = *_Left;
		*_Left = *_Right;
		*_Right = argument;
	}

	internal static unsafe galdezo.mfa.adapter.IActionHandler* bal(std.es* s)
	{
		return *(galdezo.mfa.adapter.IActionHandler**)s;
	}

	internal static unsafe std.fm* bam(std.fm* s)
	{
		*(int*)s = 0;
		*(int*)((ulong)s + 4uL) = 0;
		*(int*)((ulong)s + 8uL) = 0;
		return s;
	}

	internal static unsafe void ban(std.dt* s, sbyte* A_0, sbyte* A_1)
	{
	}

	/// <summary>
	/// Grows by half. A capacity of 10 with _Newsize 12 gives num2 = 5 and returns 15; with
	/// _Newsize 20 the 15 is too small, so 20 is returned.
	/// </summary>
	internal static unsafe uint VectorCalculateGrowth(std.dt* s, uint _Newsize)
	{
		uint num = (uint)(*(int*)((ulong)s + 8uL) - *(int*)s);
		uint result = _Newsize;
		uint num2 = num >> 1;
		// Tests num + num/2 <= 2147483647 without adding, so the sum cannot wrap; when the test
		// fails, _Newsize is returned unchanged.
		if (num <= 2147483647u - num2)
		{
			uint num3 = num2 + num;
			result = ((num3 >= _Newsize) ? num3 : _Newsize);
		}
		return result;
	}

	/// <summary>
	/// Treats the vector as its allocator at the same address and hands the range to bbn; bay does
	/// the same, and its std.bq tag only selects the overload.
	/// </summary>
	internal static unsafe void bar(std.dt* s, sbyte* _First, sbyte* _Last, sbyte* _Dest)
	{
		std.fi* allocator = (std.fi*)s;
		bbn(_First, _Last, _Dest, allocator);
	}

	/// <summary>
	/// The same limit that VectorBuy checks before it calls bao.
	/// </summary>
	internal static unsafe uint VectorMaxSize(std.dt* s)
	{
		return int.MaxValue;
	}

	internal static unsafe sbyte* bat(std.bf* s)
	{
		return *(sbyte**)s;
	}

	internal static unsafe std.fi* bax(std.fi* s)
	{
		return s;
	}

	internal static unsafe std.fi* dai(std.ff* s)
	{
		return (std.fi*)s;
	}

	internal static unsafe void bay(std.dt* s, sbyte* _First, sbyte* _Last, sbyte* _Dest, std.bq A_4)
	{
		std.fi* allocator = (std.fi*)s;
		bbn(_First, _Last, _Dest, allocator);
	}

	internal static unsafe std.fe._Bxty* baz(std.fe._Bxty* s)
	{
		return s;
	}

	internal static unsafe std.fi* dam(std.fs* s)
	{
		return (std.fi*)s;
	}

	internal static unsafe sbyte* bba(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe void bbc(std.bf* _First, std.bf* _Last)
	{
	}

	internal static unsafe GALDEZO.MFA.Adapter.d.__l3.dm* bbd(GALDEZO.MFA.Adapter.d.__l3.dm* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.fi* bbf(std.fi* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void bbh(sbyte* A_0, sbyte* A_1, std.fi* A_2, std.bq A_3)
	{
	}

	internal static unsafe sbyte** bbj(sbyte** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Over-allocates by 35 bytes so that a 32-byte aligned address, with a 4-byte slot before it,
	/// always fits in the block.
	/// </summary>
	internal static unsafe void* AllocateAligned(uint _Bytes)
	{
		uint size = _Bytes + 35u;
		// Unsigned wrap check: near uint.MaxValue the sum becomes smaller than _Bytes, and size is
		// clamped instead.
		if (size <= _Bytes)
		{
			size = uint.MaxValue;
		}
		void* container = @new(size);
		if (container != null)
		{
			// Adds 35 and clears the low five bits; a block at 0x1004 gives 0x1027, which masks to
			// 0x1020. The result lies between container + 4 and container + 35, so the saved
			// container word below it and the _Bytes after it stay inside the block.
			void* aligned = (void*)(((uint)container + 35u) & 4294967264u);
			*(int*)((ulong)aligned - 4uL) = (int)container;
			return aligned;
		}
		// Reached only when @new gave null; null is returned if that call comes back.
		_invalid_parameter_noinfo_noreturn();
		return null;
	}

	internal static unsafe galdezo.mfa.adapter.IActionHandler** bbl(galdezo.mfa.adapter.IActionHandler** _Arg)
	{
		return _Arg;
	}

	internal static unsafe std._Ref_count_base** bbm(std._Ref_count_base** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Distance between the pointers stored at _First and _Last, both read as 32-bit ints; bcr
	/// computes the same.
	/// </summary>
	internal static unsafe int bbo(sbyte** _First, sbyte** _Last)
	{
		return *(int*)_Last - *(int*)_First;
	}

	/// <summary>
	/// Frees the 12-byte object only when _Dealloc is true.
	/// </summary>
	internal static unsafe void bbp(std.gq* s, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
	{
		if (_Dealloc)
		{
			delete(s, 12u);
		}
	}

	/// <summary>
	/// The dm part starts 4 bytes in, at the same offset that bcc uses.
	/// </summary>
	internal static unsafe void* bbq(std.gq* s)
	{
		return (void*)((ulong)s + 4uL);
	}

	/// <summary>
	/// Zeroes start, last and end first, so a request of 0 leaves an empty vector and returns
	/// false. Otherwise start and last point at the new block, and end is start plus _Newcapacity;
	/// a 100-byte block at 0x2000 gives an end of 0x2064.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool VectorBuy(std.dt* s, uint _Newcapacity)
	{
		*(int*)s = 0;
		*(int*)((ulong)s + 4uL) = 0;
		*(int*)((ulong)s + 8uL) = 0;
		bool result = false;
		if (_Newcapacity > 0)
		{
			if (_Newcapacity > 2147483647u)
			{
				bao();
			}
			// Unlike AllocateBytes, a zero size never reaches here, so no null branch is needed;
			// 4096 bytes and above use the 32-byte aligned path.
			void* argument = ((_Newcapacity >= 4096) ? AllocateAligned(_Newcapacity) : @new(_Newcapacity));
			*(void**)s = *(void**)((ulong)s + 4uL) = argument;
			*(int*)((ulong)s + 8uL) = (int)((ulong)argument + (ulong)_Newcapacity);
			result = true;
		}
		return result;
	}

	internal static unsafe sbyte* bbw(sbyte* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Byte count from _First to _Last; bcp computes the same with a tag.
	/// </summary>
	internal static unsafe int bbx(sbyte* _First, sbyte* _Last)
	{
		return (int)(_Last - _First);
	}

	/// <summary>
	/// Same allocator cast as bar, but calls bcq and returns its result.
	/// </summary>
	internal static unsafe sbyte* bby(std.dt* s, sbyte* _First, sbyte* _Last, sbyte* _Dest)
	{
		std.fi* allocator = (std.fi*)s;
		return bcq(_First, _Last, _Dest, allocator);
	}

	internal static unsafe sbyte* bbz(sbyte* _First, int _Off)
	{
		return _First + _Off;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bcb(GALDEZO.MFA.Adapter.d.__l3.dm* _Arg)
	{
		return true;
	}

	/// <summary>
	/// Runs NativeDmOperation on the dm 4 bytes into s, with the int read from t.
	/// </summary>
	internal static unsafe void bcc(std.gq* s, int* t)
	{
		NativeDmOperation((GALDEZO.MFA.Adapter.d.__l3.dm*)((ulong)s + 4uL), *t);
	}

	internal static unsafe GALDEZO.MFA.Adapter.d.__l3.dm* bcd(GALDEZO.MFA.Adapter.d.__l3.dm* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns _Src unchanged; A_1 is not read.
	/// </summary>
	internal static unsafe sbyte* bcf(sbyte* _Src, int A_1)
	{
		return _Src;
	}

	/// <summary>
	/// Copies _Last - _First bytes with memmove, so the ranges may overlap, and returns the address
	/// just past the copy: 6 bytes copied to 0x3000 return 0x3006. The difference is taken as
	/// unsigned, so _First must not be after _Last. bcu, bda, bdc and bcw copy the same way.
	/// </summary>
	internal static unsafe sbyte* bch(sbyte* _First, sbyte* _Last, sbyte* _Dest, std.fi* A_3, std._Really_trivial_ptr_iterator_tag A_4, std.bq A_5)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((ulong)_Dest + num);
	}

	/// <summary>
	/// Writes the raw pointer _UIt into the iterator slot.
	/// </summary>
	internal static unsafe void bci(sbyte** _It, sbyte* _UIt)
	{
		*_It = _UIt;
	}

	internal static unsafe GALDEZO.MFA.Adapter.d.__l3.dm* bck(GALDEZO.MFA.Adapter.d.__l3.dm* _Val)
	{
		return _Val;
	}

	internal static unsafe std.fl* bcn(std.fl* s)
	{
		return s;
	}

	internal static unsafe int* bco(int* _Arg)
	{
		return _Arg;
	}

	internal static unsafe int bcp(sbyte* _First, sbyte* _Last, std.random_access_iterator_tag A_2)
	{
		return (int)(_Last - _First);
	}

	internal static unsafe int bcr(sbyte** _First, sbyte** _Last)
	{
		return *(int*)_Last - *(int*)_First;
	}

	/// <summary>
	/// Moves the stored pointer by _Off bytes, backward when _Off is negative; bdb does the same.
	/// </summary>
	internal static unsafe void bcs(sbyte** _Where, int _Off)
	{
		*(int*)_Where = *(int*)_Where + _Off;
	}

	internal static unsafe sbyte* bcu(sbyte* _First, sbyte* _Last, sbyte* _Dest, std._Trivially_copyable_ptr_iterator_tag A_3)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((ulong)_Dest + num);
	}

	/// <summary>
	/// Returns true for any input; only the std.cf tag sets it apart from the one-argument bcb.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bcb(GALDEZO.MFA.Adapter.d.__l3.dm* A_0, std.cf A_1)
	{
		return true;
	}

	/// <summary>
	/// Uses s itself, unlike bcc, which steps 4 bytes in first; bcz and bdd do the same as this
	/// one.
	/// </summary>
	internal static unsafe void bcv(GALDEZO.MFA.Adapter.d.__l3.dm* s, int* t)
	{
		NativeDmOperation(s, *t);
	}

	internal static unsafe sbyte* bcw(sbyte* _First, sbyte* _Last, sbyte* _Dest)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((ulong)_Dest + num);
	}

	internal static unsafe GALDEZO.MFA.Adapter.d.__l3.dm* bcx(GALDEZO.MFA.Adapter.d.__l3.dm* _Arg)
	{
		return _Arg;
	}

	internal static unsafe GALDEZO.MFA.Adapter.d.__l3.dm* bcy(GALDEZO.MFA.Adapter.d.__l3.dm* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void bcz(GALDEZO.MFA.Adapter.d.__l3.dm* _Obj, int* s)
	{
		NativeDmOperation(_Obj, *s);
	}

	internal static unsafe sbyte* bda(sbyte* _First, sbyte* _Last, sbyte* _Dest, std.fi* A_3, std._Really_trivial_ptr_iterator_tag A_4, std.bq A_5)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((ulong)_Dest + num);
	}

	internal static unsafe void bdb(sbyte** _Where, int _Off, std.random_access_iterator_tag A_2)
	{
		*(int*)_Where = *(int*)_Where + _Off;
	}

	internal static unsafe sbyte* bdc(sbyte* _First, sbyte* _Last, sbyte* _Dest)
	{
		uint num = (uint)(_Last - _First);
		memmove(_Dest, _First, num);
		return (sbyte*)((ulong)_Dest + num);
	}

	internal static unsafe void bdd(GALDEZO.MFA.Adapter.d.__l3.dm* _Obj, int* s)
	{
		NativeDmOperation(_Obj, *s);
	}

	/// <summary>
	/// _N counts 2-byte chars, so it is doubled into bytes: 5 chars move 10 bytes. memmove returns
	/// the destination.
	/// </summary>
	internal static unsafe char* wmemmove(char* _S1, char* _S2, uint _N)
	{
		return (char*)memmove(_S1, _S2, _N << 1);
	}

	internal static unsafe void bde(std._Container_base0* s, std._Container_base0* A_0)
	{
	}

	/// <summary>
	/// Sets both counts, at offsets 4 and 8, to 1; offset 0 is not written.
	/// </summary>
	internal static unsafe std._Ref_count_base* RefCountConstruct(std._Ref_count_base* s)
	{
		*(int*)((ulong)s + 4uL) = 1;
		*(int*)((ulong)s + 8uL) = 1;
		return s;
	}

	internal static unsafe void bdj(std._Ref_count_base* s)
	{
	}

	/// <summary>
	/// Returns null for any type_info asked for.
	/// </summary>
	internal static unsafe void* bdk(std._Ref_count_base* s, type_info* A_0)
	{
		return null;
	}

	/// <summary>
	/// Stores the 32-bit result of cxm(true) at offset 4.
	/// </summary>
	internal static unsafe std.locale* auk(std.locale* s)
	{
		*(int*)((ulong)s + 4uL) = (int)cxm(true);
		return s;
	}

	/// <summary>
	/// Releases the reference at offset 4 when it is non-zero, then deletes the 8-byte object only
	/// if bit 0 of A_1 is set. s is returned either way, even after it has been deleted.
	/// </summary>
	internal static unsafe void* bec(std.kr* s, uint A_1)
	{
		uint num = (uint)(*(int*)((ulong)s + 4uL));
		if (num != 0)
		{
			ReleaseRefCount(num);
		}
		if ((A_1 & 1) != 0)
		{
			delete(s, 8u);
		}
		return s;
	}

	/// <summary>
	/// The same release step as bec, without freeing s; bfi does likewise.
	/// </summary>
	internal static unsafe void bed(std.kr* s)
	{
		uint num = (uint)(*(int*)((ulong)s + 4uL));
		if (num != 0)
		{
			ReleaseRefCount(num);
		}
	}

	/// <summary>
	/// Returns a fixed 0; bei returns 6 and bej returns false, and none of them reads its argument.
	/// </summary>
	internal static unsafe int beh(std.ld* A_0)
	{
		return 0;
	}

	internal static unsafe int bei(std.ld* A_0)
	{
		return 6;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bej(std.ld* A_0)
	{
		return false;
	}

	/// <summary>
	/// Consumes nothing: *_Mid2 is set to _First2 and 0 is returned.
	/// </summary>
	internal static unsafe int bel(std.ld* s, _Mbstatet* A_1, sbyte* _First2, sbyte* A_3, sbyte** _Mid2)
	{
		*_Mid2 = _First2;
		return 0;
	}

	/// <summary>
	/// Start plus _Pos * 68 bytes, so _Pos 3 is 204 bytes in. _Pos is not checked here and must
	/// stay below FactorDataVectorSize.
	/// </summary>
	internal static unsafe galdezo.mfa.adapter.FactorData* FactorDataVectorAt(std.lx* s, uint _Pos)
	{
		return (galdezo.mfa.adapter.FactorData*)((int)(_Pos * 68u) + *(int*)s);
	}

	internal static unsafe uint FactorDataVectorSize(std.lx* s)
	{
		// Element count is (last - start) / 68; FactorDataVectorCapacity uses end-of-storage
		// instead and so gives the capacity.
		return (uint)(*(int*)((ulong)s + 4uL) - *(int*)s) / 68u;
	}

	/// <summary>
	/// Teardown of the whole list goes through bfq.
	/// </summary>
	internal static unsafe void FactorDataVectorDestroy(std.lx* s)
	{
		bfq(s);
	}

	internal static unsafe std.lx* FactorDataVectorConstruct(std.lx* s)
	{
		*(int*)s = 0;
		*(int*)((ulong)s + 4uL) = 0;
		*(int*)((ulong)s + 8uL) = 0;
		return s;
	}

	/// <summary>
	/// Each entry is 24 bytes, so _Pos 2 is 48 bytes past start; the position is not checked here.
	/// </summary>
	internal static unsafe std.cz* StringVectorAt(std.lb* s, uint _Pos)
	{
		return (std.cz*)((int)(_Pos * 24u) + *(int*)s);
	}

	/// <summary>
	/// 72 bytes in use give 3 strings.
	/// </summary>
	internal static unsafe uint StringVectorSize(std.lb* s)
	{
		return (uint)(*(int*)((ulong)s + 4uL) - *(int*)s) / 24u;
	}

	/// <summary>
	/// Drops the element pointer that StringVectorEmplaceBack returns.
	/// </summary>
	internal static unsafe void StringVectorPushBack(std.lb* s, std.cz* _Val)
	{
		StringVectorEmplaceBack(s, _Val);
	}

	/// <summary>
	/// When last and end differ there is spare capacity and the value is built in place by
	/// StringVectorEmplaceBackWithUnusedCapacity; otherwise bin appends at last through the
	/// reallocating path.
	/// </summary>
	internal static unsafe std.cz* StringVectorEmplaceBack(std.lb* s, std.cz* _Val)
	{
		if (*(int*)((ulong)s + 8uL) != *(int*)((ulong)s + 4uL))
		{
			return StringVectorEmplaceBackWithUnusedCapacity(s, _Val);
		}
		return bin(s, *(int*)((ulong)s + 4uL), _Val);
	}

	/// <summary>
	/// Needs spare room: czz builds a copy of _Val at last, then last moves forward one 24-byte
	/// entry and the new element's address is returned.
	/// </summary>
	internal static unsafe std.cz* StringVectorEmplaceBackWithUnusedCapacity(std.lb* s, std.cz* _Val)
	{
		czz(*(std.cz**)((ulong)s + 4uL), _Val);
		std.cz* result = (std.cz*)(*(int*)((ulong)s + 4uL));
		*(int*)((ulong)s + 4uL) = *(int*)((ulong)s + 4uL) + 24;
		return result;
	}

	/// <summary>
	/// Teardown of the list goes through bfx.
	/// </summary>
	internal static unsafe void StringVectorDestroy(std.lb* s)
	{
		bfx(s);
	}

	/// <summary>
	/// Takes over the block of _Right: start, last and end are copied and then cleared in _Right,
	/// leaving one owner and an empty _Right. The first zeroing of s is overwritten at once by the
	/// copies.
	/// </summary>
	internal static unsafe std.lb* StringVectorMoveConstruct(std.lb* s, std.lb* _Right)
	{
		*(int*)s = 0;
		*(int*)((ulong)s + 4uL) = 0;
		*(int*)((ulong)s + 8uL) = 0;
		*(int*)s = *(int*)_Right;
		*(int*)((ulong)s + 4uL) = *(int*)((ulong)_Right + 4uL);
		*(int*)((ulong)s + 8uL) = *(int*)((ulong)_Right + 8uL);
		*(int*)_Right = 0;
		*(int*)((ulong)_Right + 4uL) = 0;
		*(int*)((ulong)_Right + 8uL) = 0;
		return s;
	}

	internal static unsafe std.lb* StringVectorConstruct(std.lb* s)
	{
		*(int*)s = 0;
		*(int*)((ulong)s + 4uL) = 0;
		*(int*)((ulong)s + 8uL) = 0;
		return s;
	}

	/// <summary>
	/// A capacity at offset 20 of 8 or more means the chars are on the heap at the pointer in word
	/// 0; otherwise they are inline at s.
	/// </summary>
	internal static unsafe char* bfa(std.dx* s)
	{
		return ((8u <= (uint)(*(int*)((ulong)s + 20uL))) ? (*(char**)s) : ((char*)s));
	}

	internal static unsafe void bff(std.ev* s)
	{
	}

	internal static unsafe void bfg(std.ez* s)
	{
	}

	internal static unsafe void bfh(std.fd* s)
	{
	}

	internal static unsafe void bfi(std.lz* s)
	{
		uint num = (uint)(*(int*)((ulong)s + 4uL));
		if (num != 0)
		{
			ReleaseRefCount(num);
		}
	}

	internal static unsafe std.mf* bfl(std.mf* s, std.mf* A_1)
	{
		return s;
	}

	/// <summary>
	/// The last word at offset 4; dao returns the same, bfn and dap return the start word, and bgs
	/// returns the end word.
	/// </summary>
	internal static unsafe galdezo.mfa.adapter.FactorData** bfm(std.mg* s)
	{
		return (galdezo.mfa.adapter.FactorData**)((ulong)s + 4uL);
	}

	internal static unsafe galdezo.mfa.adapter.FactorData** dao(std.mg* s)
	{
		return (galdezo.mfa.adapter.FactorData**)((ulong)s + 4uL);
	}

	internal static unsafe galdezo.mfa.adapter.FactorData** bfn(std.mg* s)
	{
		return (galdezo.mfa.adapter.FactorData**)s;
	}

	internal static unsafe galdezo.mfa.adapter.FactorData** dap(std.mg* s)
	{
		return (galdezo.mfa.adapter.FactorData**)s;
	}

	internal static unsafe std.mf* bfo(std.mg* s)
	{
		return (std.mf*)s;
	}

	internal static unsafe std.mg* bfp(std.mg* s)
	{
		*(int*)s = 0;
		*(int*)((ulong)s + 4uL) = 0;
		*(int*)((ulong)s + 8uL) = 0;
		return s;
	}

	/// <summary>
	/// Same pattern as VectorBuy, for FactorData records of 68 bytes each; returns false and leaves
	/// the list empty when _Newcapacity is 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool FactorDataVectorBuy(std.lx* s, uint _Newcapacity)
	{
		*(int*)s = 0;
		*(int*)((ulong)s + 4uL) = 0;
		*(int*)((ulong)s + 8uL) = 0;
		bool result = false;
		if (_Newcapacity > 0)
		{
			if (_Newcapacity > 63161283u)
			{
				bgv();
			}
			galdezo.mfa.adapter.FactorData* argument = FactorDataAllocate((std.mf*)s, _Newcapacity);
			*(galdezo.mfa.adapter.FactorData**)s = *(galdezo.mfa.adapter.FactorData**)((ulong)s + 4uL) = argument;
			*(int*)((ulong)s + 8uL) = (int)_Newcapacity * 68 + (int)argument;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// The last word at offset 4; dar returns the same, bft and das return start, and bhc and dba
	/// return end.
	/// </summary>
	internal static unsafe std.cz** bfs(std.mi* s)
	{
		return (std.cz**)((ulong)s + 4uL);
	}

	internal static unsafe std.cz** dar(std.mi* s)
	{
		return (std.cz**)((ulong)s + 4uL);
	}

	internal static unsafe std.cz** bft(std.mi* s)
	{
		return (std.cz**)s;
	}

	internal static unsafe std.cz** das(std.mi* s)
	{
		return (std.cz**)s;
	}

	internal static unsafe std.mj* bfu(std.mi* s)
	{
		return (std.mj*)s;
	}

	internal static unsafe std.mi* bfv(std.mi* s)
	{
		*(int*)s = 0;
		*(int*)((ulong)s + 4uL) = 0;
		*(int*)((ulong)s + 8uL) = 0;
		return s;
	}

	internal static unsafe void bfw(std.lb* s, std.cz* A_0, std.cz* A_1)
	{
	}

	/// <summary>
	/// The test StringVectorEmplaceBack uses to choose the in-place path.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool StringVectorHasUnusedCapacity(std.lb* s)
	{
		return *(int*)((ulong)s + 8uL) != *(int*)((ulong)s + 4uL);
	}

	/// <summary>
	/// Moves all three words from _Right into s and clears _Right; the old words of s are
	/// overwritten without being zeroed first.
	/// </summary>
	internal static unsafe void bfz(std.lb* s, std.lb* _Right, std.bq A_2)
	{
		*(int*)s = *(int*)_Right;
		*(int*)((ulong)s + 4uL) = *(int*)((ulong)_Right + 4uL);
		*(int*)((ulong)s + 8uL) = *(int*)((ulong)_Right + 8uL);
		*(int*)_Right = 0;
		*(int*)((ulong)_Right + 4uL) = 0;
		*(int*)((ulong)_Right + 8uL) = 0;
	}

	internal static unsafe void bga(std.fd._Bxty* s)
	{
	}

	/// <summary>
	/// Same heap-or-inline choice as bfa; dau repeats it.
	/// </summary>
	internal static unsafe char* bgb(std.fd* s)
	{
		return ((8u <= (uint)(*(int*)((ulong)s + 20uL))) ? (*(char**)s) : ((char*)s));
	}

	internal static unsafe std.fd* bgc(std.ev* s)
	{
		return (std.fd*)s;
	}

	internal static unsafe sbyte* bge(std.ml* s)
	{
		return *(sbyte**)s;
	}

	/// <summary>
	/// Empty wide string: size 0, capacity 7 and a zero 2-byte char, so bfa takes the inline
	/// buffer.
	/// </summary>
	internal static unsafe void InitEmptyWideString(std.dx* s)
	{
		*(int*)((ulong)s + 16uL) = 0;
		*(int*)((ulong)s + 20uL) = 7;
		*(short*)s = 0;
	}

	internal static unsafe uint WideStringSize(std.dx* s)
	{
		return (uint)(*(int*)((ulong)s + 16uL));
	}

	/// <summary>
	/// A capacity of 16 or more selects the heap pointer in word 0, otherwise the inline bytes at
	/// s. bhp then stores that pointer in t with no container, and t is returned.
	/// </summary>
	internal static unsafe std.ml* axe(std.cz* s, std.ml* t)
	{
		sbyte* _Parg = ((16u <= (uint)(*(int*)((ulong)s + 20uL))) ? (*(sbyte**)s) : ((sbyte*)s));
		return bhp(t, _Parg, null);
	}

	internal static unsafe std.mf* bgr(std.mp* s)
	{
		return (std.mf*)s;
	}

	internal static unsafe galdezo.mfa.adapter.FactorData** bgs(std.mg* s)
	{
		return (galdezo.mfa.adapter.FactorData**)((ulong)s + 8uL);
	}

	internal static unsafe std.mq* bgt(std.mg* s)
	{
		return (std.mq*)s;
	}

	internal static unsafe std.mq* day(std.mg* s)
	{
		return (std.mq*)s;
	}

	internal static unsafe std.mf* daq(std.mg* s)
	{
		return (std.mf*)s;
	}

	internal static unsafe void bgu(std.mg* s)
	{
	}

	/// <summary>
	/// Calls blq with 0 on each 68-byte record from _First up to, but not including, _Last, and an
	/// empty range does nothing. The loop stops only on equality, so _Last must be a whole number
	/// of records after _First.
	/// </summary>
	internal static unsafe void FactorDataVectorDestroyRange(std.lx* s, galdezo.mfa.adapter.FactorData* _First, galdezo.mfa.adapter.FactorData* _Last)
	{
		galdezo.mfa.adapter.FactorData* ptr = _First;
		if (_First != _Last)
		{
			do
			{
				blq(ptr, 0u);
				ptr = (galdezo.mfa.adapter.FactorData*)((ulong)ptr + 68uL);
			}
			while (ptr != _Last);
		}
	}

	/// <summary>
	/// 680 bytes from start to end give 10 records.
	/// </summary>
	internal static unsafe uint FactorDataVectorCapacity(std.lx* s)
	{
		return (uint)(*(int*)((ulong)s + 8uL) - *(int*)s) / 68u;
	}

	/// <summary>
	/// The largest count whose byte size fits 32 bits: 63161283 * 68 = 4294967244, while one more
	/// gives 4294967312.
	/// </summary>
	internal static unsafe uint FactorDataVectorMaxSize(std.lx* A_0)
	{
		return 63161283u;
	}

	/// <summary>
	/// Above that count the product would wrap, so the byte size is clamped to uint.MaxValue
	/// instead.
	/// </summary>
	internal static unsafe galdezo.mfa.adapter.FactorData* FactorDataAllocate(std.mf* s, uint _Count)
	{
		uint num = _Count * 68u;
		if (_Count > 63161283u)
		{
			num = uint.MaxValue;
		}
		// Zero bytes yields null without allocating; 4096 bytes or more uses the aligned path in
		// AllocateAligned.
		return (galdezo.mfa.adapter.FactorData*)((num >= 4096) ? AllocateAligned(num) : ((num == 0) ? null : @new(num)));
	}

	internal static unsafe std.mj* bhb(std.ms* s)
	{
		return (std.mj*)s;
	}

	internal static unsafe std.cz** bhc(std.mi* s)
	{
		return (std.cz**)((ulong)s + 8uL);
	}

	internal static unsafe std.cz** dba(std.mi* s)
	{
		return (std.cz**)((ulong)s + 8uL);
	}

	internal static unsafe std.mt* bhd(std.mi* s)
	{
		return (std.mt*)s;
	}

	internal static unsafe std.mt* dbb(std.mi* s)
	{
		return (std.mt*)s;
	}

	internal static unsafe void bhe(std.mi* s, std.mi* _Right)
	{
	}

	internal static unsafe void bhf(std.mi* s)
	{
	}

	/// <summary>
	/// End minus start, divided by 24.
	/// </summary>
	internal static unsafe uint StringVectorCapacity(std.lb* s)
	{
		return (uint)(*(int*)((ulong)s + 8uL) - *(int*)s) / 24u;
	}

	internal static unsafe std.fd* bhj(std.ez* s)
	{
		return (std.fd*)s;
	}

	/// <summary>
	/// True when the text is on the heap, meaning the capacity at offset 20 is 8 or more.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bhk(std.fd* s)
	{
		return 8u <= (uint)(*(int*)((ulong)s + 20uL));
	}

	internal static unsafe char* dau(std.fd* s)
	{
		return ((8u <= (uint)(*(int*)((ulong)s + 20uL))) ? (*(char**)s) : ((char*)s));
	}

	internal static unsafe std.fp* bhl(std.fp* s, std.fp* A_1)
	{
		return s;
	}

	internal static unsafe std.fp* bhm(std.ev* s)
	{
		return (std.fp*)s;
	}

	internal static unsafe std.fd* dav(std.ev* s)
	{
		return (std.fd*)s;
	}

	internal static unsafe std.fp* dbd(std.ev* s)
	{
		return (std.fp*)s;
	}

	internal static unsafe void bhn(std.ev* s)
	{
	}

	internal static unsafe sbyte* bho(std.bf* s)
	{
		return *(sbyte**)s;
	}

	/// <summary>
	/// Stores _Parg as the iterator's pointer; _Pstring is not recorded.
	/// </summary>
	internal static unsafe std.ml* bhp(std.ml* s, sbyte* _Parg, std._Container_base0* _Pstring)
	{
		*(sbyte**)s = _Parg;
		return s;
	}

	internal static unsafe void AssignWideChar(char* _Left, char* _Right)
	{
		*(short*)_Left = *(short*)_Right;
	}

	/// <summary>
	/// Same doubling as wmemmove: _Count chars become _Count * 2 bytes.
	/// </summary>
	internal static unsafe char* MoveWideChars(char* _First1, char* _First2, uint _Count)
	{
		return (char*)memmove(_First1, _First2, _Count << 1);
	}

	/// <summary>
	/// Counts 2-byte chars up to the zero terminator: for two chars, ptr ends 4 bytes past _First,
	/// and shifting right by 1 gives 2. An empty text skips the loop and gives 0.
	/// </summary>
	internal static unsafe uint WideStringLength(char* _First)
	{
		char* ptr = _First;
		if (*(short*)_First != 0)
		{
			do
			{
				ptr = (char*)((ulong)ptr + 2uL);
			}
			while (*(short*)ptr != 0);
		}
		return (uint)(int)((ulong)ptr - (ulong)_First >> 1);
	}

	internal static unsafe std.mq* bhv(std.mp* s)
	{
		return (std.mq*)s;
	}

	internal static unsafe std.mq* dbe(std.mp* s)
	{
		return (std.mq*)s;
	}
}
