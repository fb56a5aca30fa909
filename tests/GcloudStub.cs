/*
 * Declares the native gcloud entry points that tests call to make the library raise callbacks into
 * ApolloOBJManager, all imported with the C calling convention. Each one takes a registered OBJ_ID
 * and, except for the void form, the name of the handler to run; tests bring them into scope with
 * using static.
 */
using System;
using System.Runtime.InteropServices;

namespace Tests
{
    /// <summary>
    /// The gcloud stand-in's own events (stubs/gcloud.c), which raise the callbacks that
    /// ApolloOBJManager set.
    /// </summary>
    internal static class GcloudStub
    {
        /// <summary>
        /// One library name is shared by every import and is resolved through the runtime's native
        /// library search.
        /// </summary>
        private const string Library = "gcloud";

        /// <summary>
        /// The strings are marshalled as C strings, and the function name is matched against the
        /// receiver's handler methods.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void gcloud_stub_send_message(ulong objectId, string function, string param);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void gcloud_stub_send_struct(ulong objectId, string function, IntPtr param);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void gcloud_stub_send_result(ulong objectId, string function, int result);
        /// <summary>
        /// resultLen is the byte count of the encoded Result, 4 for its single int; the tests also
        /// pass null with 0.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void gcloud_stub_send_result_struct(ulong objectId, string function, byte[] resultBuffer, int resultLen);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void gcloud_stub_send_buffer(ulong objectId, string function, byte[] buffer, int len);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void gcloud_stub_send_result_buffer(ulong objectId, string function, int result, byte[] buffer, int len);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void gcloud_stub_send_result_struct_buffer(ulong objectId, string function, byte[] resultBuffer, int resultLen, byte[] buffer, int len);
        /// <summary>
        /// This form has no function name: the id is routed to PerformVoidMethodWithId along with
        /// methodId.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void gcloud_stub_send_void_method(ulong objectId, int methodId);
    }
}
