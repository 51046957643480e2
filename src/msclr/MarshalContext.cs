/*
 * Hands out native copies of managed strings whose lifetime is tied to a marshal_context.
 * ConvertToNative passes the string to MarshalHelper.marshal_as. That method builds a
 * UnicodeStringHandle, which allocates a UTF-16 copy and writes its address into the caller's
 * pointer; the handle is then appended to the context's clean-up list. The pointer stays usable
 * until the context is disposed, and Dispose then disposes every listed handle and empties the
 * list. AnsiStringHandle and BstrStringHandle follow the same free-on-dispose pattern with
 * different native free calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace msclr {
namespace interop {

internal class context_node_base {
    public context_node_base() {    }
    public static Boolean _Needs_Context = true;
}

internal partial class marshal_context : IDisposable {
    /// <summary>
    /// Owns every handle created through this context. It is readonly, so the list object is never
    /// replaced, only cleared.
    /// </summary>
    internal readonly LinkedList<Object> _clean_up_list = new LinkedList<Object>();
    public marshal_context() {    }

    /// <summary>
    /// Items that are not IDisposable are skipped; the list is cleared, so a second dispose frees
    /// nothing.
    /// </summary>
    private void DisposeNodes() {
        IDisposable disposable;
        LinkedList<Object>.Enumerator enumerator = _clean_up_list.GetEnumerator();
        while(enumerator.MoveNext()) {
            disposable = enumerator.Current as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }
        _clean_up_list.Clear();
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing) {
        if (disposing)
            DisposeNodes();
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Each call allocates and registers a new copy, so converting the same string twice holds two
    /// buffers until disposal.
    /// </summary>
    public unsafe Char* ConvertToNative(ref String _from) {
        return marshal_context.MarshalHelper.marshal_as(ref _from, _clean_up_list);
    }

    public partial class MarshalHelper {
        public MarshalHelper() {    }

        public static unsafe Char* marshal_as(ref String _from, LinkedList<Object> _clean_up_list) {
            Char* nativeString = null;
            // The handle writes the buffer address into nativeString through its address. For a
            // null string the allocation yields IntPtr.Zero, so a null pointer is returned.
            UnicodeStringHandle handle = new UnicodeStringHandle(&nativeString, _from);
            // Registering the handle is what lets the context free the buffer later; an
            // unregistered buffer would never be released.
            _clean_up_list.AddLast(handle);
            return nativeString;
        }
    }
}

internal class AnsiStringHandle : context_node_base, IDisposable {
    private unsafe SByte* _ptr;

    private void Destroy() {
        FreeNative();
    }

    private unsafe void FreeNative() {
        if (_ptr != null)
            Module1.adb(_ptr);
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing) {
        // Both branches end in FreeNative, which passes a non-null _ptr to Module1.adb.
        if (disposing)
            Destroy();
        else
            FreeNative();
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

internal class UnicodeStringHandle : context_node_base, IDisposable {
    private IntPtr _ip;

    public unsafe UnicodeStringHandle(Char** _to_object, String _from_object) {
        _ip = Marshal.StringToHGlobalUni(_from_object);
        *_to_object = (Char*)_ip.ToPointer();
    }

    private void Destroy() {
        FreeNative();
    }

    private void FreeNative() {
        if (_ip != IntPtr.Zero)
            Marshal.FreeHGlobal(_ip);
        // Resetting to zero makes a second Dispose skip the free instead of releasing the same
        // block again.
        _ip = IntPtr.Zero;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing) {
        if (disposing)
            Destroy();
        else
            FreeNative();
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

internal class BstrStringHandle : context_node_base, IDisposable {
    private IntPtr _ip;

    public unsafe BstrStringHandle(Char** _to_object, String from) {
        // StringToBSTR returns a pointer to the first character, past the length prefix, and
        // FreeBSTR expects that same address back.
        _ip = Marshal.StringToBSTR(from);
        *_to_object = (Char*)_ip.ToPointer();
    }

    private void Destroy() {
        FreeNative();
    }

    private void FreeNative() {
        if (_ip != IntPtr.Zero)
            Marshal.FreeBSTR(_ip);
        _ip = IntPtr.Zero;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing) {
        if (disposing)
            Destroy();
        else
            FreeNative();
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

} // namespace interop

} // namespace msclr
