/*
 * Manages raw 32-bit memory layouts for three kinds of object: 8-byte handles that pair an action
 * object pointer with a control word, a three-pointer store of 48-byte
 * FactorEnrollmentPropertyAdapter elements, and callback holders that keep an implementation
 * pointer at offset 36. Every handle family follows one pattern. Construct nulls both words and
 * passes the handle and object to a per-type helper. SetPtrRep overwrites both words. Release and
 * Delete pass a non-zero word at offset 4 to ReleaseRefCount. The element store keeps first, last
 * and end pointers at offsets 0, 4 and 8, and FactorPropertyVectorBuy and FactorPropertyAllocate
 * fill it. Sizes, capacities and distances are byte differences divided by FactorPropertySize.
 */
using galdezo.mfa.adapter;

internal partial class Module1 {
    /// <summary>
    /// Byte stride of one element. Every index, size, capacity, distance and allocation size in
    /// this file multiplies or divides by it, so it has to match the element's real size.
    /// </summary>
    private const uint FactorPropertySize = 48u;
    /// <summary>
    /// 89478485 × 48 = 4294967280 fits in a uint, but 89478486 × 48 = 4294967328 does not. This is
    /// therefore the largest element count whose byte size fits in 32 bits. It is returned as the
    /// max size and checked before allocating.
    /// </summary>
    private const uint FactorPropertyMaxCount = 89478485u;

    /// <summary>
    /// Scalar-deleting destructor for a shared reference to a GetBTStateAction. The reference is 8
    /// bytes: the object pointer sits at offset 0 and the control block pointer at offset 4. The
    /// control block is passed to ReleaseRefCount only when it is non-null, so an empty reference
    /// releases nothing.
    /// </summary>
    internal static unsafe void* GetBTStateActionPtrDelete(std.GetBTStateActionPtr* s, uint flags) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
        // Bit 0 of flags decides whether the 8-byte handle block itself is freed. With flags 0
        // only the reference is released, so a handle embedded in other storage can be torn down
        // in place.
        if ((flags & 1u) != 0u) {
            delete(s, 8u);
        }
        // The returned pointer is s even after bit 0 freed it, so a caller must not dereference
        // the result in that case.
        return s;
    }
    /// <summary>
    /// Releases the reference but does not clear either word. The handle still holds both old
    /// pointers afterwards, so releasing it a second time would pass the same control word again.
    /// </summary>
    internal static unsafe void GetBTStateActionPtrRelease(std.GetBTStateActionPtr* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    /// <summary>
    /// Same release as GetBTStateActionPtrRelease, typed for the base handle. Both read the control
    /// word at offset 4, so the two handle types share that layout.
    /// </summary>
    internal static unsafe void GetBTStateActionPtrBaseRelease(std.GetBTStateActionPtrBase* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    /// <summary>
    /// Nulls both words before passing the handle, _Px and a fresh std.cf value to ckt, so ckt
    /// starts from an empty handle.
    /// </summary>
    internal static unsafe std.GetBTStateActionPtr* GetBTStateActionPtrConstruct(std.GetBTStateActionPtr* s, GetBTStateAction* _Px) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        ckt(s, _Px, new std.cf());
        return s;
    }
    /// <summary>
    /// Reads the object pointer at offset 0 with no null check. An empty handle yields null.
    /// </summary>
    internal static unsafe GetBTStateAction* GetBTStateActionPtrGet(std.GetBTStateActionPtr* s) {
        return *(GetBTStateAction**)s;
    }
    /// <summary>
    /// Builds an empty base handle with both words null. A later release then reads a zero control
    /// word and calls nothing.
    /// </summary>
    internal static unsafe std.GetBTStateActionPtrBase* GetBTStateActionPtrBaseConstruct(std.GetBTStateActionPtrBase* s) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        return s;
    }
    internal static unsafe GetBTStateAction* GetBTStateActionPtrBaseGet(std.GetBTStateActionPtrBase* s) {
        return *(GetBTStateAction**)s;
    }
    internal static unsafe void GetBTStateActionRefCountDestroy(std.GetBTStateActionRefCount* s) {
    }
    /// <summary>
    /// Overwrites both words without releasing the control block already stored. Any prior
    /// reference must be released or moved out first, or it is never passed to ReleaseRefCount.
    /// </summary>
    internal static unsafe void GetBTStateActionPtrSetPtrRep(std.GetBTStateActionPtr* s, GetBTStateAction* _Px, std._Ref_count_base* _Rx) {
        *(GetBTStateAction**)s = _Px;
        *(std._Ref_count_base**)((byte*)s + 4) = _Rx;
    }
    /// <summary>
    /// Same raw two-word overwrite as GetBTStateActionPtrSetPtrRep, for the base handle. Nothing is
    /// released here.
    /// </summary>
    internal static unsafe void GetBTStateActionPtrBaseSetPtrRep(std.GetBTStateActionPtrBase* s, GetBTStateAction* _Other_ptr, std._Ref_count_base* _Other_rep) {
        *(GetBTStateAction**)s = _Other_ptr;
        *(std._Ref_count_base**)((byte*)s + 4) = _Other_rep;
    }
    internal static unsafe void GetBTStateActionPtrSetPtrRepAndEnableShared(std.GetBTStateActionPtr* _This, GetBTStateAction* _Ptr) {
    }
    internal static unsafe void GetBTStateActionPtrEnableShared(std.GetBTStateActionPtr* ptr, GetBTStateAction* action, std.cf tag) {
    }

    /// <summary>
    /// Lays out the adapter as a 4-byte integer at offset 0 followed by a three-pointer property
    /// store at offset 4. Zeroing all three pointers gives a store whose size and capacity both
    /// compute to 0.
    /// </summary>
    internal static unsafe FactorEnrollmentDataAdapter* FactorEnrollmentDataAdapterConstruct(FactorEnrollmentDataAdapter* s) {
        *(int*)s = 0;
        std.vo* properties = (std.vo*)((byte*)s + 4);
        *(void**)properties = null;
        *(void**)((byte*)properties + 4) = null;
        *(void**)((byte*)properties + 8) = null;
        return s;
    }
    /// <summary>
    /// Only the property store at offset 4 goes to clx. The integer at offset 0 needs no teardown.
    /// </summary>
    internal static unsafe void FactorEnrollmentDataAdapterDestroy(FactorEnrollmentDataAdapter* s) {
        clx((std.vo*)((byte*)s + 4));
    }
    /// <summary>
    /// Copies the leading integer word directly, then passes the destination and source stores at
    /// offset 4 to clq.
    /// </summary>
    internal static unsafe FactorEnrollmentDataAdapter* FactorEnrollmentDataAdapterCopyConstruct(FactorEnrollmentDataAdapter* s, FactorEnrollmentDataAdapter* other) {
        *(int*)s = *(int*)other;
        clq((std.vo*)((byte*)s + 4), (std.vo*)((byte*)other + 4));
        return s;
    }

    /// <summary>
    /// Same teardown as GetBTStateActionPtrDelete. A non-zero control word goes to ReleaseRefCount,
    /// and the 8-byte block is freed only when bit 0 of flags is set.
    /// </summary>
    internal static unsafe void* GetFactorEnrollmentDataActionPtrDelete(std.GetFactorEnrollmentDataActionPtr* s, uint flags) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
        if ((flags & 1u) != 0u) {
            delete(s, 8u);
        }
        return s;
    }
    /// <summary>
    /// Releases the control word at offset 4 if it is non-zero and leaves both words in place.
    /// </summary>
    internal static unsafe void GetFactorEnrollmentDataActionPtrRelease(std.GetFactorEnrollmentDataActionPtr* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }

    /// <summary>
    /// Indexes by byte arithmetic from the first pointer, so position 3 lands 3 × 48 = 144 bytes
    /// in. Nothing compares _Pos with the last pointer, so callers must keep _Pos below
    /// FactorPropertyVectorSize.
    /// </summary>
    internal static unsafe FactorEnrollmentPropertyAdapter* FactorPropertyVectorAt(std.vo* s, uint _Pos) {
        return (FactorEnrollmentPropertyAdapter*)((byte*)*(FactorEnrollmentPropertyAdapter**)s + _Pos * FactorPropertySize);
    }
    /// <summary>
    /// Size is (last − first) / 48. With first at address 1000 and last at 1144 the difference is
    /// 144 bytes, giving 3 elements. A store whose three pointers are null gives 0.
    /// </summary>
    internal static unsafe uint FactorPropertyVectorSize(std.vo* s) {
        byte* first = *(byte**)s;
        byte* last = *(byte**)((byte*)s + 4);
        return (uint)((int)(last - first) / (int)FactorPropertySize);
    }
    /// <summary>
    /// Same call that FactorEnrollmentDataAdapterDestroy makes on its embedded store.
    /// </summary>
    internal static unsafe void FactorPropertyVectorDestroy(std.vo* s) {
        clx(s);
    }
    /// <summary>
    /// An empty store has all three pointers null, so size, capacity and FactorPropertyDistance all
    /// give 0.
    /// </summary>
    internal static unsafe std.vo* FactorPropertyVectorConstruct(std.vo* s) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        *(void**)((byte*)s + 8) = null;
        return s;
    }
    /// <summary>
    /// Base-handle release with the same non-zero check on the offset-4 word.
    /// </summary>
    internal static unsafe void GetFactorEnrollmentDataActionPtrBaseRelease(std.GetFactorEnrollmentDataActionPtrBase* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    /// <summary>
    /// Returns s without reading _Al. None of the allocator helpers in this file read any allocator
    /// field, which is also why FactorPropertyGetAllocator can return the store's own address.
    /// </summary>
    internal static unsafe std.vr* FactorPropertyAllocatorCopy(std.vr* s, std.vr* _Al) {
        return s;
    }
    /// <summary>
    /// Returns the address of the last slot at offset 4, so callers can read or advance it in
    /// place. FactorPropertyMyFirst gives offset 0 and FactorPropertyMyEnd gives offset 8.
    /// </summary>
    internal static unsafe FactorEnrollmentPropertyAdapter** FactorPropertyMyLast(std.vs* s) {
        return (FactorEnrollmentPropertyAdapter**)((byte*)s + 4);
    }
    /// <summary>
    /// Returns the same address as FactorPropertyMyLast.
    /// </summary>
    internal static unsafe FactorEnrollmentPropertyAdapter** FactorPropertyMyLastConst(std.vs* s) {
        return (FactorEnrollmentPropertyAdapter**)((byte*)s + 4);
    }
    /// <summary>
    /// The first slot is at offset 0, the same address as the store itself.
    /// </summary>
    internal static unsafe FactorEnrollmentPropertyAdapter** FactorPropertyMyFirst(std.vs* s) {
        return (FactorEnrollmentPropertyAdapter**)s;
    }
    /// <summary>
    /// Returns the same address as FactorPropertyMyFirst.
    /// </summary>
    internal static unsafe FactorEnrollmentPropertyAdapter** FactorPropertyMyFirstConst(std.vs* s) {
        return (FactorEnrollmentPropertyAdapter**)s;
    }
    /// <summary>
    /// The allocator view and the pointer triple share one address, because the allocator adds no
    /// bytes of its own.
    /// </summary>
    internal static unsafe std.vr* FactorPropertyGetAllocator(std.vs* s) {
        return (std.vr*)s;
    }
    /// <summary>
    /// Zeroes first, last and end, giving an empty store.
    /// </summary>
    internal static unsafe std.vs* FactorPropertyVectorAllocConstruct(std.vs* s) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        *(void**)((byte*)s + 8) = null;
        return s;
    }
    /// <summary>
    /// Resets the store to empty before anything else, so a zero request leaves it empty and
    /// returns false. Pointers held before the call are overwritten without being freed, so old
    /// storage must be released first. If the request is valid, first and last both point at the
    /// new block and end is placed _Newcapacity × 48 bytes after them. For example, a capacity of 4
    /// gives end = first + 192, size 0 and capacity 4.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool FactorPropertyVectorBuy(std.vo* s, uint _Newcapacity) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        *(void**)((byte*)s + 8) = null;
        if (_Newcapacity == 0u) {
            return false;
        }
        // A request above the 32-bit byte limit calls cmd before the allocation step below.
        if (_Newcapacity > FactorPropertyMaxCount) {
            cmd();
        }
        // A zero count was rejected above, and any valid count gives at least 48 bytes. A null
        // here can therefore only come from AllocateAligned or @new.
        FactorEnrollmentPropertyAdapter* storage = FactorPropertyAllocate((std.vr*)s, _Newcapacity);
        *(FactorEnrollmentPropertyAdapter**)s = storage;
        *(FactorEnrollmentPropertyAdapter**)((byte*)s + 4) = storage;
        *(FactorEnrollmentPropertyAdapter**)((byte*)s + 8) = (FactorEnrollmentPropertyAdapter*)((byte*)storage + (int)_Newcapacity * (int)FactorPropertySize);
        return true;
    }
    /// <summary>
    /// The allocator part of the pair starts at offset 0, the same address as the pair.
    /// </summary>
    internal static unsafe std.vr* FactorPropertyPairFirst(std.vt* s) {
        return (std.vr*)s;
    }
    /// <summary>
    /// The end slot at offset 8 marks the end of the allocated block, not of the built elements.
    /// Capacity is measured up to it.
    /// </summary>
    internal static unsafe FactorEnrollmentPropertyAdapter** FactorPropertyMyEnd(std.vs* s) {
        return (FactorEnrollmentPropertyAdapter**)((byte*)s + 8);
    }
    /// <summary>
    /// The pointer triple starts at the pair's own address.
    /// </summary>
    internal static unsafe std.vu* FactorPropertyGetData(std.vs* s) {
        return (std.vu*)s;
    }
    internal static unsafe std.vu* FactorPropertyGetDataConst(std.vs* s) {
        return (std.vu*)s;
    }
    internal static unsafe std.vr* FactorPropertyGetAllocatorConst(std.vs* s) {
        return (std.vr*)s;
    }
    internal static unsafe void FactorPropertyVectorAllocDestroy(std.vs* s) {
    }
    /// <summary>
    /// Passes _First, _Last and the store's address, cast as the allocator argument, to cmr.
    /// </summary>
    internal static unsafe void FactorPropertyVectorDestroyRange(std.vo* s, FactorEnrollmentPropertyAdapter* _First, FactorEnrollmentPropertyAdapter* _Last) {
        cmr(_First, _Last, (std.vr*)s);
    }
    /// <summary>
    /// Capacity is (end − first) / 48. After FactorPropertyVectorBuy with 4, the difference is 192
    /// bytes, giving 4.
    /// </summary>
    internal static unsafe uint FactorPropertyVectorCapacity(std.vo* s) {
        byte* first = *(byte**)s;
        byte* end = *(byte**)((byte*)s + 8);
        return (uint)((int)(end - first) / (int)FactorPropertySize);
    }
    /// <summary>
    /// Returns the constant limit whatever s holds.
    /// </summary>
    internal static unsafe uint FactorPropertyVectorMaxSize(std.vo* s) {
        return FactorPropertyMaxCount;
    }
    /// <summary>
    /// The byte count is clamped to uint.MaxValue when _Count exceeds the limit, so a wrapped small
    /// product can never reach an allocator. Blocks of 4096 bytes or more go through
    /// AllocateAligned and smaller ones through new. A count of zero yields null with no
    /// allocation, and the matching free must take the same path by size.
    /// </summary>
    internal static unsafe FactorEnrollmentPropertyAdapter* FactorPropertyAllocate(std.vr* s, uint _Count) {
        // The multiply wraps once _Count exceeds FactorPropertyMaxCount. For 89478486 the true
        // product 4294967328 wraps to 32, and the check below replaces that with uint.MaxValue.
        uint byteCount = _Count * FactorPropertySize;
        if (FactorPropertyMaxCount < _Count) {
            byteCount = uint.MaxValue;
        }
        void* block;
        // A count of 86 gives 4128 bytes and goes to AllocateAligned, while 85 gives 4080 bytes
        // and goes to @new. A clamped uint.MaxValue also takes the aligned path.
        if (byteCount >= 4096u) {
            block = AllocateAligned(byteCount);
        } else if (byteCount != 0u) {
            block = @new(byteCount);
        } else {
            block = null;
        }
        return (FactorEnrollmentPropertyAdapter*)block;
    }
    /// <summary>
    /// Every pair view returns the same address, because the allocator part takes no space before
    /// the triple.
    /// </summary>
    internal static unsafe std.vu* FactorPropertyPairSecond(std.vt* s) {
        return (std.vu*)s;
    }
    internal static unsafe std.vu* FactorPropertyPairSecondConst(std.vt* s) {
        return (std.vu*)s;
    }
    internal static unsafe std.vr* FactorPropertyPairFirstConst(std.vt* s) {
        return (std.vr*)s;
    }
    /// <summary>
    /// Same limit as FactorPropertyVectorMaxSize. The allocator argument is not read.
    /// </summary>
    internal static unsafe uint FactorPropertyAllocatorMaxSize(std.vr* allocator) {
        return FactorPropertyMaxCount;
    }
    internal static unsafe FactorEnrollmentPropertyAdapter** FactorPropertyMyEndConst(std.vs* s) {
        return (FactorEnrollmentPropertyAdapter**)((byte*)s + 8);
    }
    /// <summary>
    /// Nulls both words, then passes the handle, _Px and a fresh std.cf value to cmx.
    /// </summary>
    internal static unsafe std.GetFactorEnrollmentDataActionPtr* GetFactorEnrollmentDataActionPtrConstruct(std.GetFactorEnrollmentDataActionPtr* s, GetFactorEnrollmentDataAction* _Px) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        cmx(s, _Px, new std.cf());
        return s;
    }
    /// <summary>
    /// Reads the object pointer at offset 0. An empty handle gives null.
    /// </summary>
    internal static unsafe GetFactorEnrollmentDataAction* GetFactorEnrollmentDataActionPtrGet(std.GetFactorEnrollmentDataActionPtr* s) {
        return *(GetFactorEnrollmentDataAction**)s;
    }
    /// <summary>
    /// _Al is not read, and the store starts empty exactly as in
    /// FactorPropertyVectorAllocConstruct.
    /// </summary>
    internal static unsafe std.vs* FactorPropertyVectorAllocConstructWithAllocator(std.vs* s, std.vr* _Al) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        *(void**)((byte*)s + 8) = null;
        return s;
    }
    /// <summary>
    /// The store's own address stands in for the allocator argument. The pointer cnc returns is
    /// passed back unchanged.
    /// </summary>
    internal static unsafe FactorEnrollmentPropertyAdapter* FactorPropertyVectorUmove(std.vo* s, FactorEnrollmentPropertyAdapter* _First, FactorEnrollmentPropertyAdapter* _Last, FactorEnrollmentPropertyAdapter* _Dest) {
        return cnc(_First, _Last, _Dest, (std.vr*)s);
    }
    /// <summary>
    /// The tag only selects this overload. All three pointers start null.
    /// </summary>
    internal static unsafe std.vt* FactorPropertyPairConstruct(std.vt* s, std._Zero_then_variadic_args_t tag) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        *(void**)((byte*)s + 8) = null;
        return s;
    }
    /// <summary>
    /// Same clamped byte count as FactorPropertyAllocate, without allocating. A count of 10 gives
    /// 480, 89478485 gives 4294967280, and any larger count gives uint.MaxValue.
    /// </summary>
    internal static uint FactorPropertyByteCount(uint _Count) {
        uint byteCount = _Count * FactorPropertySize;
        uint result;
        if (FactorPropertyMaxCount >= _Count) {
            result = byteCount;
        } else {
            result = uint.MaxValue;
        }
        return result;
    }
    /// <summary>
    /// Empty base handle with both words null.
    /// </summary>
    internal static unsafe std.GetFactorEnrollmentDataActionPtrBase* GetFactorEnrollmentDataActionPtrBaseConstruct(std.GetFactorEnrollmentDataActionPtrBase* s) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        return s;
    }
    internal static unsafe GetFactorEnrollmentDataAction* GetFactorEnrollmentDataActionPtrBaseGet(std.GetFactorEnrollmentDataActionPtrBase* s) {
        return *(GetFactorEnrollmentDataAction**)s;
    }
    /// <summary>
    /// Zeroes the three-pointer triple.
    /// </summary>
    internal static unsafe std.vu* FactorPropertyVectorValConstruct(std.vu* s) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        *(void**)((byte*)s + 8) = null;
        return s;
    }
    internal static unsafe std.vr* FactorPropertyAllocatorConstruct(std.vr* s) {
        return s;
    }
    /// <summary>
    /// Element iterators are plain pointers, so unwrapping returns the argument unchanged.
    /// </summary>
    internal static unsafe FactorEnrollmentPropertyAdapter* FactorPropertyUnfancy(FactorEnrollmentPropertyAdapter* _Ptr) {
        return _Ptr;
    }
    internal static unsafe std.vr* FactorPropertyAllocatorForward(std.vr* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// _Val1 is not read, and the triple starts empty.
    /// </summary>
    internal static unsafe std.vt* FactorPropertyPairConstructWithAllocator(std.vt* s, std._One_then_variadic_args_t tag, std.vr* _Val1) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        *(void**)((byte*)s + 8) = null;
        return s;
    }
    /// <summary>
    /// Dereferences both slots, so callers pass slot addresses such as those from
    /// FactorPropertyMyFirst and FactorPropertyMyLast. Slots 240 bytes apart give 5.
    /// </summary>
    internal static unsafe int FactorPropertyDistance(FactorEnrollmentPropertyAdapter** _First, FactorEnrollmentPropertyAdapter** _Last) {
        return (int)((byte*)*_Last - (byte*)*_First) / (int)FactorPropertySize;
    }
    internal static unsafe void GetFactorEnrollmentDataActionRefCountDestroy(std.GetFactorEnrollmentDataActionRefCount* s) {
    }
    /// <summary>
    /// Raw two-word store with no release of the previous control word.
    /// </summary>
    internal static unsafe void GetFactorEnrollmentDataActionPtrSetPtrRep(std.GetFactorEnrollmentDataActionPtr* s, GetFactorEnrollmentDataAction* _Px, std._Ref_count_base* _Rx) {
        *(GetFactorEnrollmentDataAction**)s = _Px;
        *(std._Ref_count_base**)((byte*)s + 4) = _Rx;
    }
    /// <summary>
    /// The tag argument is not read, and the pointer comes back unchanged.
    /// </summary>
    internal static unsafe FactorEnrollmentPropertyAdapter* FactorPropertyUnchecked(FactorEnrollmentPropertyAdapter* _Src, int tag) {
        return _Src;
    }
    internal static unsafe FactorEnrollmentPropertyAdapter* FactorPropertyGetUnwrapped(FactorEnrollmentPropertyAdapter* _Ptr) {
        return _Ptr;
    }
    /// <summary>
    /// Writes the unwrapped pointer back into the iterator slot.
    /// </summary>
    internal static unsafe void FactorPropertySeek(FactorEnrollmentPropertyAdapter** _It, FactorEnrollmentPropertyAdapter* _UIt) {
        *_It = _UIt;
    }
    /// <summary>
    /// Moves the start word up to the current last. A following FactorPropertyBackoutDestroy then
    /// receives an empty range. The returned last is the first unfilled slot.
    /// </summary>
    internal static unsafe FactorEnrollmentPropertyAdapter* FactorPropertyBackoutRelease(std.vw* s) {
        FactorEnrollmentPropertyAdapter* last = *(FactorEnrollmentPropertyAdapter**)((byte*)s + 4);
        *(FactorEnrollmentPropertyAdapter**)s = last;
        return last;
    }
    /// <summary>
    /// Passes the start word (offset 0), the last word (offset 4) and the allocator (offset 8) to
    /// cmr. Unless FactorPropertyBackoutRelease ran first, this range spans every element emplaced
    /// since construction.
    /// </summary>
    internal static unsafe void FactorPropertyBackoutDestroy(std.vw* s) {
        cmr(*(FactorEnrollmentPropertyAdapter**)s, *(FactorEnrollmentPropertyAdapter**)((byte*)s + 4), *(std.vr**)((byte*)s + 8));
    }
    /// <summary>
    /// Start and last both begin at _Dest, so destroying at once passes an empty range. The
    /// allocator pointer is kept at offset 8 for FactorPropertyBackoutDestroy.
    /// </summary>
    internal static unsafe std.vw* FactorPropertyBackoutConstruct(std.vw* s, FactorEnrollmentPropertyAdapter* _Dest, std.vr* _Al_) {
        *(FactorEnrollmentPropertyAdapter**)s = _Dest;
        *(FactorEnrollmentPropertyAdapter**)((byte*)s + 4) = _Dest;
        *(std.vr**)((byte*)s + 8) = _Al_;
        return s;
    }
    /// <summary>
    /// Raw two-word store for the base handle.
    /// </summary>
    internal static unsafe void GetFactorEnrollmentDataActionPtrBaseSetPtrRep(std.GetFactorEnrollmentDataActionPtrBase* s, GetFactorEnrollmentDataAction* _Other_ptr, std._Ref_count_base* _Other_rep) {
        *(GetFactorEnrollmentDataAction**)s = _Other_ptr;
        *(std._Ref_count_base**)((byte*)s + 4) = _Other_rep;
    }
    internal static unsafe void GetFactorEnrollmentDataActionPtrSetPtrRepAndEnableShared(std.GetFactorEnrollmentDataActionPtr* _This, GetFactorEnrollmentDataAction* _Ptr) {
    }
    /// <summary>
    /// Last advances only after coc returns, so it covers just the slots coc has finished. Starting
    /// at _Dest, three emplacements leave last at _Dest + 144.
    /// </summary>
    internal static unsafe void FactorPropertyBackoutEmplaceBack(std.vw* s, FactorEnrollmentPropertyAdapter* value) {
        FactorEnrollmentPropertyAdapter** last = (FactorEnrollmentPropertyAdapter**)((byte*)s + 4);
        coc(*last, value);
        *last = (FactorEnrollmentPropertyAdapter*)((byte*)*last + FactorPropertySize);
    }
    internal static unsafe void GetFactorEnrollmentDataActionPtrEnableShared(std.GetFactorEnrollmentDataActionPtr* ptr, GetFactorEnrollmentDataAction* action, std.cf tag) {
    }
    internal static unsafe FactorEnrollmentPropertyAdapter* FactorPropertyForward(FactorEnrollmentPropertyAdapter* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// The allocator argument is not read. The call is the same coc step that
    /// FactorPropertyBackoutEmplaceBack uses.
    /// </summary>
    internal static unsafe void FactorPropertyAllocatorConstructElement(std.vr* allocator, FactorEnrollmentPropertyAdapter* _Ptr, FactorEnrollmentPropertyAdapter* value) {
        coc(_Ptr, value);
    }

    /// <summary>
    /// Same release-then-optional-free teardown as the other handle deletes, on an 8-byte block.
    /// </summary>
    internal static unsafe void* GetUsersActionPtrDelete(std.GetUsersActionPtr* s, uint flags) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
        if ((flags & 1u) != 0u) {
            delete(s, 8u);
        }
        return s;
    }
    /// <summary>
    /// Releases the non-zero control word and leaves both words unchanged.
    /// </summary>
    internal static unsafe void GetUsersActionPtrRelease(std.GetUsersActionPtr* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    internal static unsafe void GetUsersActionPtrBaseRelease(std.GetUsersActionPtrBase* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    /// <summary>
    /// Nulls both words, then passes the handle, _Px and a fresh std.cf value to coq.
    /// </summary>
    internal static unsafe std.GetUsersActionPtr* GetUsersActionPtrConstruct(std.GetUsersActionPtr* s, GetUsersAction* _Px) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        coq(s, _Px, new std.cf());
        return s;
    }
    /// <summary>
    /// Object pointer at offset 0, with no null check.
    /// </summary>
    internal static unsafe GetUsersAction* GetUsersActionPtrGet(std.GetUsersActionPtr* s) {
        return *(GetUsersAction**)s;
    }
    internal static unsafe std.GetUsersActionPtrBase* GetUsersActionPtrBaseConstruct(std.GetUsersActionPtrBase* s) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        return s;
    }
    internal static unsafe GetUsersAction* GetUsersActionPtrBaseGet(std.GetUsersActionPtrBase* s) {
        return *(GetUsersAction**)s;
    }
    internal static unsafe void GetUsersActionRefCountDestroy(std.GetUsersActionRefCount* s) {
    }
    /// <summary>
    /// Overwrites both words without releasing what was there.
    /// </summary>
    internal static unsafe void GetUsersActionPtrSetPtrRep(std.GetUsersActionPtr* s, GetUsersAction* _Px, std._Ref_count_base* _Rx) {
        *(GetUsersAction**)s = _Px;
        *(std._Ref_count_base**)((byte*)s + 4) = _Rx;
    }
    internal static unsafe void GetUsersActionPtrBaseSetPtrRep(std.GetUsersActionPtrBase* s, GetUsersAction* _Other_ptr, std._Ref_count_base* _Other_rep) {
        *(GetUsersAction**)s = _Other_ptr;
        *(std._Ref_count_base**)((byte*)s + 4) = _Other_rep;
    }
    internal static unsafe void GetUsersActionPtrSetPtrRepAndEnableShared(std.GetUsersActionPtr* _This, GetUsersAction* _Ptr) {
    }
    internal static unsafe void GetUsersActionPtrEnableShared(std.GetUsersActionPtr* ptr, GetUsersAction* action, std.cf tag) {
    }

    /// <summary>
    /// Frees the 8-byte block only when bit 0 of flags is set, after releasing any non-zero control
    /// word.
    /// </summary>
    internal static unsafe void* GetFactorEnrollmentParametersActionPtrDelete(std.GetFactorEnrollmentParametersActionPtr* s, uint flags) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
        if ((flags & 1u) != 0u) {
            delete(s, 8u);
        }
        return s;
    }
    internal static unsafe void GetFactorEnrollmentParametersActionPtrRelease(std.GetFactorEnrollmentParametersActionPtr* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    internal static unsafe void GetFactorEnrollmentParametersActionPtrBaseRelease(std.GetFactorEnrollmentParametersActionPtrBase* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    /// <summary>
    /// Nulls both words, then passes the handle, _Px and a fresh std.cf value to cpo.
    /// </summary>
    internal static unsafe std.GetFactorEnrollmentParametersActionPtr* GetFactorEnrollmentParametersActionPtrConstruct(std.GetFactorEnrollmentParametersActionPtr* s, GetFactorEnrollmentParametersAction* _Px) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        cpo(s, _Px, new std.cf());
        return s;
    }
    /// <summary>
    /// Reads offset 0. An empty handle gives null.
    /// </summary>
    internal static unsafe GetFactorEnrollmentParametersAction* GetFactorEnrollmentParametersActionPtrGet(std.GetFactorEnrollmentParametersActionPtr* s) {
        return *(GetFactorEnrollmentParametersAction**)s;
    }
    internal static unsafe std.GetFactorEnrollmentParametersActionPtrBase* GetFactorEnrollmentParametersActionPtrBaseConstruct(std.GetFactorEnrollmentParametersActionPtrBase* s) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        return s;
    }
    internal static unsafe GetFactorEnrollmentParametersAction* GetFactorEnrollmentParametersActionPtrBaseGet(std.GetFactorEnrollmentParametersActionPtrBase* s) {
        return *(GetFactorEnrollmentParametersAction**)s;
    }
    internal static unsafe void GetFactorEnrollmentParametersActionRefCountDestroy(std.GetFactorEnrollmentParametersActionRefCount* s) {
    }
    /// <summary>
    /// Two-word overwrite. The previous control word is not released.
    /// </summary>
    internal static unsafe void GetFactorEnrollmentParametersActionPtrSetPtrRep(std.GetFactorEnrollmentParametersActionPtr* s, GetFactorEnrollmentParametersAction* _Px, std._Ref_count_base* _Rx) {
        *(GetFactorEnrollmentParametersAction**)s = _Px;
        *(std._Ref_count_base**)((byte*)s + 4) = _Rx;
    }
    internal static unsafe void GetFactorEnrollmentParametersActionPtrBaseSetPtrRep(std.GetFactorEnrollmentParametersActionPtrBase* s, GetFactorEnrollmentParametersAction* _Other_ptr, std._Ref_count_base* _Other_rep) {
        *(GetFactorEnrollmentParametersAction**)s = _Other_ptr;
        *(std._Ref_count_base**)((byte*)s + 4) = _Other_rep;
    }
    internal static unsafe void GetFactorEnrollmentParametersActionPtrSetPtrRepAndEnableShared(std.GetFactorEnrollmentParametersActionPtr* _This, GetFactorEnrollmentParametersAction* _Ptr) {
    }
    internal static unsafe void GetFactorEnrollmentParametersActionPtrEnableShared(std.GetFactorEnrollmentParametersActionPtr* ptr, GetFactorEnrollmentParametersAction* action, std.cf tag) {
    }

    /// <summary>
    /// Same two-step teardown, with the free controlled by bit 0 of flags.
    /// </summary>
    internal static unsafe void* NoopActionPtrDelete(std.NoopActionPtr* s, uint flags) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
        if ((flags & 1u) != 0u) {
            delete(s, 8u);
        }
        return s;
    }
    internal static unsafe void NoopActionPtrRelease(std.NoopActionPtr* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    internal static unsafe void NoopActionPtrBaseRelease(std.NoopActionPtrBase* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    /// <summary>
    /// Nulls both words, then passes the handle, _Px and a fresh std.cf value to cqi.
    /// </summary>
    internal static unsafe std.NoopActionPtr* NoopActionPtrConstruct(std.NoopActionPtr* s, NoopAction* _Px) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        cqi(s, _Px, new std.cf());
        return s;
    }
    internal static unsafe std.NoopActionPtrBase* NoopActionPtrBaseConstruct(std.NoopActionPtrBase* s) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        return s;
    }
    internal static unsafe void NoopActionRefCountDestroy(std.NoopActionRefCount* s) {
    }
    /// <summary>
    /// Overwrites both words without releasing the old control word.
    /// </summary>
    internal static unsafe void NoopActionPtrSetPtrRep(std.NoopActionPtr* s, NoopAction* _Px, std._Ref_count_base* _Rx) {
        *(NoopAction**)s = _Px;
        *(std._Ref_count_base**)((byte*)s + 4) = _Rx;
    }
    internal static unsafe void NoopActionPtrBaseSetPtrRep(std.NoopActionPtrBase* s, NoopAction* _Other_ptr, std._Ref_count_base* _Other_rep) {
        *(NoopAction**)s = _Other_ptr;
        *(std._Ref_count_base**)((byte*)s + 4) = _Other_rep;
    }
    internal static unsafe void NoopActionPtrSetPtrRepAndEnableShared(std.NoopActionPtr* _This, NoopAction* _Ptr) {
    }
    internal static unsafe void NoopActionPtrEnableShared(std.NoopActionPtr* ptr, NoopAction* action, std.cf tag) {
    }

    /// <summary>
    /// Releases a non-zero control word, then frees 8 bytes only when bit 0 of flags is set.
    /// </summary>
    internal static unsafe void* ProofedUnenrollFactorPtrDelete(std.ProofedUnenrollFactorPtr* s, uint flags) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
        if ((flags & 1u) != 0u) {
            delete(s, 8u);
        }
        return s;
    }
    internal static unsafe void ProofedUnenrollFactorPtrRelease(std.ProofedUnenrollFactorPtr* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    internal static unsafe void ProofedUnenrollFactorPtrBaseRelease(std.ProofedUnenrollFactorPtrBase* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    /// <summary>
    /// Nulls both words, then passes the handle, _Px and a fresh std.cf value to crd.
    /// </summary>
    internal static unsafe std.ProofedUnenrollFactorPtr* ProofedUnenrollFactorPtrConstruct(std.ProofedUnenrollFactorPtr* s, ProofedUnenrollFactor* _Px) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        crd(s, _Px, new std.cf());
        return s;
    }
    internal static unsafe std.ProofedUnenrollFactorPtrBase* ProofedUnenrollFactorPtrBaseConstruct(std.ProofedUnenrollFactorPtrBase* s) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        return s;
    }
    internal static unsafe void ProofedUnenrollFactorRefCountDestroy(std.ProofedUnenrollFactorRefCount* s) {
    }
    /// <summary>
    /// Two-word overwrite with no release.
    /// </summary>
    internal static unsafe void ProofedUnenrollFactorPtrSetPtrRep(std.ProofedUnenrollFactorPtr* s, ProofedUnenrollFactor* _Px, std._Ref_count_base* _Rx) {
        *(ProofedUnenrollFactor**)s = _Px;
        *(std._Ref_count_base**)((byte*)s + 4) = _Rx;
    }
    internal static unsafe void ProofedUnenrollFactorPtrBaseSetPtrRep(std.ProofedUnenrollFactorPtrBase* s, ProofedUnenrollFactor* _Other_ptr, std._Ref_count_base* _Other_rep) {
        *(ProofedUnenrollFactor**)s = _Other_ptr;
        *(std._Ref_count_base**)((byte*)s + 4) = _Other_rep;
    }
    internal static unsafe void ProofedUnenrollFactorPtrSetPtrRepAndEnableShared(std.ProofedUnenrollFactorPtr* _This, ProofedUnenrollFactor* _Ptr) {
    }
    internal static unsafe void ProofedUnenrollFactorPtrEnableShared(std.ProofedUnenrollFactorPtr* ptr, ProofedUnenrollFactor* action, std.cf tag) {
    }

    /// <summary>
    /// Same release-then-optional-free teardown on the 8-byte handle.
    /// </summary>
    internal static unsafe void* ProofedUnenrollPtdFactorPtrDelete(std.ProofedUnenrollPtdFactorPtr* s, uint flags) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
        if ((flags & 1u) != 0u) {
            delete(s, 8u);
        }
        return s;
    }
    internal static unsafe void ProofedUnenrollPtdFactorPtrRelease(std.ProofedUnenrollPtdFactorPtr* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    internal static unsafe void ProofedUnenrollPtdFactorPtrBaseRelease(std.ProofedUnenrollPtdFactorPtrBase* s) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
    }
    /// <summary>
    /// Nulls both words, then passes the handle, _Px and a fresh std.cf value to csa.
    /// </summary>
    internal static unsafe std.ProofedUnenrollPtdFactorPtr* ProofedUnenrollPtdFactorPtrConstruct(std.ProofedUnenrollPtdFactorPtr* s, ProofedUnenrollPtdFactor* _Px) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        csa(s, _Px, new std.cf());
        return s;
    }
    internal static unsafe ProofedUnenrollPtdFactor* ProofedUnenrollPtdFactorPtrGet(std.ProofedUnenrollPtdFactorPtr* s) {
        return *(ProofedUnenrollPtdFactor**)s;
    }
    /// <summary>
    /// Nulls both words of the destination, then passes it, cast to std.er, together with _Other to
    /// csb. _Other is not written in this method.
    /// </summary>
    internal static unsafe std.bk* ProofedUnenrollPtdFactorPtrConvert(std.bk* s, std.ProofedUnenrollPtdFactorPtr* _Other) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        csb((std.er*)s, _Other);
        return s;
    }
    internal static unsafe std.ProofedUnenrollPtdFactorPtrBase* ProofedUnenrollPtdFactorPtrBaseConstruct(std.ProofedUnenrollPtdFactorPtrBase* s) {
        *(void**)s = null;
        *(void**)((byte*)s + 4) = null;
        return s;
    }
    internal static unsafe ProofedUnenrollPtdFactor* ProofedUnenrollPtdFactorPtrBaseGet(std.ProofedUnenrollPtdFactorPtrBase* s) {
        return *(ProofedUnenrollPtdFactor**)s;
    }
    internal static unsafe void ProofedUnenrollPtdFactorRefCountDestroy(std.ProofedUnenrollPtdFactorRefCount* s) {
    }
    /// <summary>
    /// Two-word overwrite with no release.
    /// </summary>
    internal static unsafe void ProofedUnenrollPtdFactorPtrSetPtrRep(std.ProofedUnenrollPtdFactorPtr* s, ProofedUnenrollPtdFactor* _Px, std._Ref_count_base* _Rx) {
        *(ProofedUnenrollPtdFactor**)s = _Px;
        *(std._Ref_count_base**)((byte*)s + 4) = _Rx;
    }
    internal static unsafe void ProofedUnenrollPtdFactorPtrBaseSetPtrRep(std.ProofedUnenrollPtdFactorPtrBase* s, ProofedUnenrollPtdFactor* _Other_ptr, std._Ref_count_base* _Other_rep) {
        *(ProofedUnenrollPtdFactor**)s = _Other_ptr;
        *(std._Ref_count_base**)((byte*)s + 4) = _Other_rep;
    }
    internal static unsafe void ProofedUnenrollPtdFactorPtrSetPtrRepAndEnableShared(std.ProofedUnenrollPtdFactorPtr* _This, ProofedUnenrollPtdFactor* _Ptr) {
    }
    internal static unsafe void ProofedUnenrollPtdFactorPtrEnableShared(std.ProofedUnenrollPtdFactorPtr* ptr, ProofedUnenrollPtdFactor* action, std.cf tag) {
    }

    /// <summary>
    /// Casts to CallbackFuncClass and makes the same css call as CallbackFuncClassDestroy, so the
    /// two types are treated as starting at the same address.
    /// </summary>
    internal static unsafe void CallbackFunctionDestroy(std.CallbackFunction* s) {
        css((std.CallbackFuncClass*)s);
    }
    /// <summary>
    /// Same release-then-optional-free teardown on an 8-byte block, typed as std.oa.
    /// </summary>
    internal static unsafe void* HolderPtrDelete(std.oa* s, uint flags) {
        uint rep = *(uint*)((byte*)s + 4);
        if (rep != 0u) {
            ReleaseRefCount(rep);
        }
        if ((flags & 1u) != 0u) {
            delete(s, 8u);
        }
        return s;
    }
    internal static unsafe void CallbackFuncClassDestroy(std.CallbackFuncClass* s) {
        css(s);
    }
    /// <summary>
    /// Only the implementation pointer at offset 36 is cleared. The bytes before it are left
    /// unchanged, and CallbackIsEmpty reports true until CallbackSetImpl stores a pointer.
    /// </summary>
    internal static unsafe std.CallbackFuncClass* CallbackFuncClassConstruct(std.CallbackFuncClass* s) {
        *(std.CallbackFuncBase**)((byte*)s + 36) = null;
        return s;
    }
    /// <summary>
    /// The local space starts at the object's own address, in the bytes ahead of the implementation
    /// pointer at offset 36.
    /// </summary>
    internal static unsafe void* CallbackGetSpace(std.CallbackFuncClass* s) {
        return s;
    }
    /// <summary>
    /// Overwrites the implementation pointer without touching what it pointed to before.
    /// </summary>
    internal static unsafe void CallbackSetImpl(std.CallbackFuncClass* s, std.CallbackFuncBase* _Ptr) {
        *(std.CallbackFuncBase**)((byte*)s + 36) = _Ptr;
    }
    internal static unsafe std.CallbackFuncBase* CallbackGetImpl(std.CallbackFuncClass* s) {
        return *(std.CallbackFuncBase**)((byte*)s + 36);
    }
    /// <summary>
    /// True only when the implementation pointer points back at the object's own start, meaning the
    /// callable sits in the space CallbackGetSpace returns. Null or any other address gives false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CallbackIsLocal(std.CallbackFuncClass* s) {
        return *(std.CallbackFuncBase**)((byte*)s + 36) == (std.CallbackFuncBase*)s;
    }
    /// <summary>
    /// True only when the offset-36 pointer is null, as it is right after
    /// CallbackFuncClassConstruct.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CallbackIsEmpty(std.CallbackFuncClass* s) {
        return *(std.CallbackFuncBase**)((byte*)s + 36) == null;
    }
    internal static unsafe void* CallbackGetSpaceConst(std.CallbackFuncClass* s) {
        return s;
    }

    internal static unsafe GALDEZO.MFA.Adapter.c.__l2.ym* HandlerLambdaForward(GALDEZO.MFA.Adapter.c.__l2.ym* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Frees the 8-byte block only when _Dealloc is true. With false it does nothing at all.
    /// </summary>
    internal static unsafe void HandlerLambdaImplDeleteThis(std.yq* s, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Dealloc) {
        if (_Dealloc) {
            delete(s, 8u);
        }
    }
    /// <summary>
    /// The lambda sits at offset 4, after the block's first word. With an 8-byte block, that leaves
    /// at most 4 bytes for it.
    /// </summary>
    internal static unsafe void* HandlerLambdaImplGet(std.yq* s) {
        return (void*)((byte*)s + 4);
    }
    /// <summary>
    /// Returns true for any argument, whatever its value.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HandlerLambdaTestable(GALDEZO.MFA.Adapter.c.__l2.ym* _Arg) {
        return true;
    }
    internal static unsafe GALDEZO.MFA.Adapter.c.__l2.ym* HandlerLambdaAddress(GALDEZO.MFA.Adapter.c.__l2.ym* _Arg) {
        return _Arg;
    }
    internal static unsafe GALDEZO.MFA.Adapter.c.__l2.ym* HandlerLambdaMove(GALDEZO.MFA.Adapter.c.__l2.ym* _Val) {
        return _Val;
    }
    /// <summary>
    /// The pointer comes back unchanged.
    /// </summary>
    internal static unsafe std.CallbackFuncBase* CallbackFuncBaseMove(std.CallbackFuncBase* s) {
        return s;
    }
    internal static unsafe uint* UIntForward(uint* _Arg) {
        return _Arg;
    }
    internal static unsafe char** CharPointerForward(char** _Arg) {
        return _Arg;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HandlerLambdaTestableTag(GALDEZO.MFA.Adapter.c.__l2.ym* lambda, std.cf tag) {
        return true;
    }
    internal static unsafe GALDEZO.MFA.Adapter.c.__l2.ym* HandlerLambdaUnwrap(GALDEZO.MFA.Adapter.c.__l2.ym* _Arg) {
        return _Arg;
    }
    internal static unsafe GALDEZO.MFA.Adapter.c.__l2.ym* HandlerLambdaDecay(GALDEZO.MFA.Adapter.c.__l2.ym* _Arg) {
        return _Arg;
    }

    internal static unsafe GALDEZO.MFA.Adapter.e.__l2.za* WorkerLambdaForward(GALDEZO.MFA.Adapter.e.__l2.za* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Frees the 8-byte block only when _Dealloc is true. NativeZaOperation is not called here, so
    /// that step belongs to WorkerLambdaImplDestroyCallable.
    /// </summary>
    internal static unsafe void WorkerLambdaImplDeleteThis(std.zb* s, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Dealloc) {
        if (_Dealloc) {
            delete(s, 8u);
        }
    }
    /// <summary>
    /// The lambda is at offset 4 of the block, the same offset that WorkerLambdaImplDestroyCallable
    /// uses.
    /// </summary>
    internal static unsafe void* WorkerLambdaImplGet(std.zb* s) {
        return (void*)((byte*)s + 4);
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool WorkerLambdaTestable(GALDEZO.MFA.Adapter.e.__l2.za* _Arg) {
        return true;
    }
    /// <summary>
    /// Runs NativeZaOperation on the lambda held at offset 4 without freeing the block. Freeing is
    /// left to WorkerLambdaImplDeleteThis.
    /// </summary>
    internal static unsafe void WorkerLambdaImplDestroyCallable(std.zb* s) {
        NativeZaOperation((GALDEZO.MFA.Adapter.e.__l2.za*)((byte*)s + 4));
    }
    internal static unsafe GALDEZO.MFA.Adapter.e.__l2.za* WorkerLambdaAddress(GALDEZO.MFA.Adapter.e.__l2.za* _Arg) {
        return _Arg;
    }
    internal static unsafe GALDEZO.MFA.Adapter.e.__l2.za* WorkerLambdaMove(GALDEZO.MFA.Adapter.e.__l2.za* _Val) {
        return _Val;
    }
    internal static unsafe std.om* WorkerFuncBaseMove(std.om* s) {
        return s;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool WorkerLambdaTestableTag(GALDEZO.MFA.Adapter.e.__l2.za* lambda, std.cf tag) {
        return true;
    }
    /// <summary>
    /// Takes the lambda address itself, not the block. Passing a block here would be 4 bytes short
    /// of the lambda that WorkerLambdaImplDestroyCallable reaches.
    /// </summary>
    internal static unsafe void WorkerLambdaDestroy(GALDEZO.MFA.Adapter.e.__l2.za* s) {
        NativeZaOperation(s);
    }
    internal static unsafe GALDEZO.MFA.Adapter.e.__l2.za* WorkerLambdaUnwrap(GALDEZO.MFA.Adapter.e.__l2.za* _Arg) {
        return _Arg;
    }
    internal static unsafe GALDEZO.MFA.Adapter.e.__l2.za* WorkerLambdaDecay(GALDEZO.MFA.Adapter.e.__l2.za* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Same NativeZaOperation call as WorkerLambdaDestroy, on the lambda address.
    /// </summary>
    internal static unsafe void WorkerLambdaAllocatorDestroy(GALDEZO.MFA.Adapter.e.__l2.za* _Obj) {
        NativeZaOperation(_Obj);
    }
    /// <summary>
    /// In-place variant that makes the same NativeZaOperation call on the lambda address.
    /// </summary>
    internal static unsafe void WorkerLambdaDestroyInPlace(GALDEZO.MFA.Adapter.e.__l2.za* _Obj) {
        NativeZaOperation(_Obj);
    }
}
