/*
 * Bridges a native plugin and managed objects: one ApolloOBJManager instance hands the plugin
 * eight callbacks, keeps a map from numeric ids to ApolloOBJ instances, and routes each native
 * call to the object with that id. Objects get their id through RegApolloOBJ, which also reports
 * the id and type to a second native library. Most callbacks find a method by the name the native
 * side passes and by a fixed parameter signature. They turn pointer and length pairs into managed
 * byte arrays or a decoded Result, then invoke that method by reflection. The void-method callback
 * calls PerformVoidMethodWithId instead. The constructor also starts a background loop that drives
 * the native update until process exit, when the library is quit.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;

namespace Apollo
{
    /// <summary>
    /// Base for objects that receive native callbacks; OBJ_ID is overwritten by
    /// ApolloOBJManager.RegApolloOBJ, and OBJ_Type is sent with the native registration, so it must
    /// be set before registering.
    /// </summary>
    public class ApolloOBJ
    {
        public ulong OBJ_ID;
        public int OBJ_Type;
        /// <summary>
        /// Called by onSendVoidMethod with the id it receives; the base does nothing, and methodId
        /// is not interpreted anywhere in this class, so a subclass override decides what each
        /// value does.
        /// </summary>
        public virtual void PerformVoidMethodWithId(int methodId)
        {
        }
    }

    public class ApolloOBJManager
    {
        public const string PluginName = "gcloud";

        /// <summary>
        /// Takes the encoded InitializeInfo bytes and their length; Init casts the returned int
        /// straight to ErrorCode.
        /// </summary>
        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int gcloud_init(byte[] data, int len);
        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void gcloud_quit();
        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void abase_target_unity_enable_ui_update();
        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void abase_target_unity_update();


        /// <summary>
        /// Each setter gives the native plugin a function pointer built from one of the static
        /// delegate fields below; the plugin then calls back with an object id and, except in the
        /// void-method form, a method name.
        /// </summary>
        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setApolloSendMessageCallback([MarshalAs(UnmanagedType.FunctionPtr)] ApolloOBJManager.ApolloSendMessageDelegate callback);

        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setApolloSendStructCallback([MarshalAs(UnmanagedType.FunctionPtr)] ApolloOBJManager.ApolloSendStructDelegate callback);

        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setApolloSendResultCallback([MarshalAs(UnmanagedType.FunctionPtr)] ApolloOBJManager.ApolloSendResultDelegate callback);

        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setApolloSendResultStructCallback([MarshalAs(UnmanagedType.FunctionPtr)] ApolloOBJManager.ApolloSendResultStructDelegate callback);

        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setApolloSendBufferCallback([MarshalAs(UnmanagedType.FunctionPtr)] ApolloOBJManager.ApolloSendBufferDelegate callback);

        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setApolloSendResultBufferCallback([MarshalAs(UnmanagedType.FunctionPtr)] ApolloOBJManager.ApolloSendResultBufferDelegate callback);

        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setApolloSendResultStructBufferCallback([MarshalAs(UnmanagedType.FunctionPtr)] ApolloOBJManager.ApolloSendResultStructBufferDelegate callback);

        [DllImport(PluginName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setApolloSendVoidMethodCallback([MarshalAs(UnmanagedType.FunctionPtr)] ApolloOBJManager.ApolloSendVoidMethodDelegate callback);

        /// <summary>
        /// Keys are the ids handed out by RegApolloOBJ. Writes happen inside lock(ins) and the
        /// callbacks read inside lock(Ins), which is the same object once the instance exists. A
        /// reused id replaces the earlier entry.
        /// </summary>
        private Dictionary<ulong, ApolloOBJ> MapObjects = new Dictionary<ulong, ApolloOBJ>();

        public static  string DllName = "";


        /// <summary>
        /// Registration in a second native library using stdcall; the instance RegApolloOBJ
        /// overload calls it after storing the object, and a caller that omits type sends 0.
        /// </summary>
        [DllImport("GameDll.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void RegApolloOBJ(ulong objectId, int type=0);
        /// <summary>
        /// Next id to hand out; it starts at 1 and skips 0 on wraparound, so 0 never names a
        /// registered object.
        /// </summary>
        private static ulong s_objectId = 1;
        /// <summary>
        /// Private, so the only instance comes from Ins. The callback setters run before the update
        /// thread starts, and the static delegate fields are already initialized by then.
        /// </summary>
        private ApolloOBJManager()
        {
        

            abase_target_unity_enable_ui_update();
            setApolloSendMessageCallback(pOnSendMessage);
            setApolloSendStructCallback(pOnSendStruct);
            setApolloSendResultCallback(pOnSendResult);
            setApolloSendResultStructCallback(pOnSendResultStruct);
            setApolloSendBufferCallback(pOnSendBuffer);
            setApolloSendResultBufferCallback(pOnSendResultBuffer);
            setApolloSendResultStructBufferCallback(pOnSendResultStructBuffer);
            setApolloSendVoidMethodCallback(pOnSendVoidMethod);

            // This loop calls the native update about every 10 ms until the process exits. Its
            // thread is a background one, so it does not keep the process alive; at exit the loop
            // stops and the library is quit.
            bool quitting = false;
            Thread thread = new Thread(() =>
            {
                while (!Volatile.Read(ref quitting))
                {
                    abase_target_unity_update();
                    Thread.Sleep(10);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                Volatile.Write(ref quitting, true);
                // An exit called from a handler on the loop's own thread can't wait for it.
                if (Thread.CurrentThread != thread)
                {
                    // Waiting here makes gcloud_quit run only after the loop has returned from its
                    // last native update call, never while one is in progress.
                    thread.Join();
                }
                gcloud_quit();
            };
        }

        private static ApolloOBJManager ins = null;
        /// <summary>
        /// Creates the manager on first access; because the callbacks are handed to the plugin only
        /// in the constructor, no callback can arrive before Ins has been read once.
        /// </summary>
        public static ApolloOBJManager Ins
        {
            get
            {
                if (ins == null)
                {
                    ins = new ApolloOBJManager();
                }
                return ins;
            }
        }

        /// <summary>
        /// Encodes the id and key into a byte array and passes it to gcloud_init. An encoding
        /// failure returns InnerError without calling native code; otherwise the native return
        /// value becomes the Result's ErrorCode.
        /// </summary>
        public Result Init(long gameId, string gameKey)
        {
            InitializeInfo info = new InitializeInfo(gameId, gameKey);
            byte[] data;
            if (!info.Encode(out data))
            {
                return new Result(ErrorCode.InnerError);
            }
            int rc =  gcloud_init(data, data.Length);
            return new Result((ErrorCode)rc);
        }
        /// <summary>
        /// Assigns the next id, stores the object and registers it natively under one lock, so two
        /// threads can't draw the same id or interleave map writes. Example: with s_objectId at
        /// ulong.MaxValue, the object gets that id, the counter wraps to 0 and is reset to 1.
        /// </summary>
        public void RegApolloOBJ(ApolloOBJ bc) 
        {
            lock(ins)
            {
                bc.OBJ_ID = s_objectId++;
                if(s_objectId == 0)
                {
                    s_objectId = 1;
                }
                MapObjects[bc.OBJ_ID] = bc;
                RegApolloOBJ(bc.OBJ_ID, bc.OBJ_Type);

            }

        }
        /// <summary>
        /// Dispatches a string message. An unknown id returns quietly. Otherwise a method named
        /// function with one string parameter is looked up by reflection, public or not, instance
        /// or static. If none exists, or function is null, the call is dropped.
        /// </summary>
        [MonoPInvokeCallback(typeof(ApolloSendMessageDelegate))]
        private static void onSendMessage(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, [MarshalAs(UnmanagedType.LPStr)] string param)
        {
            // The map is read under the same lock that RegApolloOBJ writes it under.
            ApolloOBJ bc;
            lock (Ins)
            {
                if (!Ins.MapObjects.ContainsKey(objectId))
                {
                    return;
                }

                bc = Ins.MapObjects[objectId];
            }
            if (bc != null && function != null)
            {
                var methodInfo = bc.GetType().GetMethod(function,
                    BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreReturn,
                    null, new Type[] { typeof(string) }, null);
                if (methodInfo != null)
                {
                    methodInfo.Invoke(bc, new object[] { param });
                }
            }
        }
        /// <summary>
        /// Same lookup as onSendMessage, but the method must take a single int, which receives the
        /// native result value; the id is read with the indexer, without the ContainsKey check.
        /// </summary>
        [MonoPInvokeCallback(typeof(ApolloSendResultDelegate))]
        private static void onSendResult(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, int result)
        {
            ApolloOBJ bc;
            lock (Ins)
            {
                bc = Ins.MapObjects[objectId];
            }
            if (bc != null && function != null)
            {
                var methodInfo = bc.GetType().GetMethod(function,
                    BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreReturn,
                    null, new Type[] { typeof(int) }, null);
                if (methodInfo != null)
                {
                    methodInfo.Invoke(bc, new object[] { result });
                }
            }
        }
        /// <summary>
        /// Expects a method taking one Result. The result bytes are copied out of native memory and
        /// decoded into it, and a failed decode drops the call. A null pointer or a non-positive
        /// length skips decoding and passes Result.Unknown.
        /// </summary>
        [MonoPInvokeCallback(typeof(ApolloSendResultStructDelegate))]
        private static void onSendResultStruct(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, System.IntPtr resultBuffer, int resultLen)
        {
            ApolloOBJ bc;
            lock (Ins)
            {
                bc = Ins.MapObjects[objectId];
            }
            if (bc != null && function != null)
            {
                var methodInfo = bc.GetType().GetMethod(function,
                    BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreReturn,
                    null, new Type[] { typeof(Result) }, null);
                if (methodInfo != null)
                {
                    Result result = Result.Unknown;
                    byte[] resultData = new byte[resultLen];
                    if (resultBuffer != System.IntPtr.Zero && resultLen > 0)
                    {
                        Marshal.Copy(resultBuffer, resultData, 0, resultLen);
                        if (!result.Decode(resultData))
                            return;
                    }

                    methodInfo.Invoke(bc, new object[] { result });
                }
            }
        }
        /// <summary>
        /// Passes the native pointer through unchanged to a method taking one IntPtr; nothing is
        /// copied here, so any reading of that memory happens inside the handler.
        /// </summary>
        [MonoPInvokeCallback(typeof(ApolloSendStructDelegate))]
        private static void onSendStruct(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, System.IntPtr param)
        {
            ApolloOBJ bc;
            lock (Ins)
            {
                bc = Ins.MapObjects[objectId];
            }
            if (bc != null && function != null)
            {
                var methodInfo = bc.GetType().GetMethod(function,
                    BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreReturn,
                    null, new Type[] { typeof(System.IntPtr) }, null);
                if (methodInfo != null)
                {
                    methodInfo.Invoke(bc, new object[] { param });
                }
            }
        }
        /// <summary>
        /// Copies len bytes of native memory into a new managed array before invoking a method
        /// taking byte[], so the handler gets its own array rather than the native pointer.
        /// </summary>
        [MonoPInvokeCallback(typeof(ApolloSendBufferDelegate))]
        private static void onSendBuffer(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, System.IntPtr buffer, int len)
        {
            ApolloOBJ bc;
            lock (Ins)
            {
                bc = Ins.MapObjects[objectId];
            }
            if (bc != null && function != null)
            {
                var methodInfo = bc.GetType().GetMethod(function,
                    BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreReturn,
                    null, new Type[] { typeof(byte[]) }, null);
                if (methodInfo != null)
                {
                    // A null or empty buffer gives the handler a zero-filled array of len bytes.
                    byte[] data = new byte[len];
                    if (buffer != System.IntPtr.Zero && len > 0)
                    {
                        Marshal.Copy(buffer, data, 0, len);
                    }
                    methodInfo.Invoke(bc, new object[] { data });
                }
            }
        }
        /// <summary>
        /// Like onSendBuffer, but the method takes the int result first and the copied byte[]
        /// second; a null pointer yields a zero-filled array of len bytes.
        /// </summary>
        [MonoPInvokeCallback(typeof(ApolloSendResultBufferDelegate))]
        private static void onSendResultBuffer(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, int result, System.IntPtr buffer, int len)
        {
            ApolloOBJ bc;
            lock (Ins)
            {
                bc = Ins.MapObjects[objectId];
            }
            if (bc != null && function != null)
            {
                var methodInfo = bc.GetType().GetMethod(function,
                    BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreReturn,
                    null, new Type[] { typeof(int), typeof(byte[]) }, null);
                if (methodInfo != null)
                {
                    byte[] data = new byte[len];
                    if (buffer != System.IntPtr.Zero && len > 0)
                    {
                        Marshal.Copy(buffer, data, 0, len);
                    }
                    methodInfo.Invoke(bc, new object[] { result, data });
                }
            }
        }
        /// <summary>
        /// Needs a method taking (Result, byte[]). Unlike onSendResultStruct, a null result
        /// pointer, a non-positive resultLen or a failed decode each drop the call. The data buffer
        /// is copied only after the result has decoded.
        /// </summary>
        [MonoPInvokeCallback(typeof(ApolloSendResultStructBufferDelegate))]
        private static void onSendResultStructBuffer(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, System.IntPtr resultBuffer, int resultLen, System.IntPtr buffer, int len)
        {
            ApolloOBJ bc;
            lock (Ins)
            {
                bc = Ins.MapObjects[objectId];
            }
            if (bc != null && function != null)
            {
                var methodInfo = bc.GetType().GetMethod(function,
                    BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreReturn,
                    null, new Type[] { typeof(Result), typeof(byte[]) }, null);
                if (methodInfo != null)
                {
                    Result result = Result.Unknown;
                    byte[] resultData;
                    if (resultBuffer != System.IntPtr.Zero && resultLen > 0)
                    {
                        resultData = new byte[resultLen];
                        Marshal.Copy(resultBuffer, resultData, 0, resultLen);
                        if (!result.Decode(resultData))
                            return;
                    }
                    else
                        return;
                    byte[] data = new byte[len];
                    if (buffer != System.IntPtr.Zero && len > 0)
                    {
                        Marshal.Copy(buffer, data, 0, len);
                    }

                    methodInfo.Invoke(bc, new object[] { result, data });
                }
            }
        }

        /// <summary>
        /// Skips reflection and the method name entirely, calling the object's
        /// PerformVoidMethodWithId override with the native method id.
        /// </summary>
        [MonoPInvokeCallback(typeof(ApolloSendVoidMethodDelegate))]
        private static void onSendVoidMethod(ulong objectId, int methodId)
        {

            ApolloOBJ bc;
            lock (Ins)
            {
                bc = Ins.MapObjects[objectId];
            }
            if (bc != null)
            {
                bc.PerformVoidMethodWithId(methodId);
            }
        }

        /// <summary>
        /// Kept in static fields so the delegates stay reachable for the life of the process; the
        /// native side holds only function pointers to them, which would dangle if the garbage
        /// collector reclaimed the delegates.
        /// </summary>
        private static ApolloOBJManager.ApolloSendMessageDelegate pOnSendMessage = onSendMessage;
        private static ApolloOBJManager.ApolloSendStructDelegate pOnSendStruct = onSendStruct;
        private static ApolloOBJManager.ApolloSendResultDelegate pOnSendResult = onSendResult;
        private static ApolloOBJManager.ApolloSendResultStructDelegate pOnSendResultStruct = onSendResultStruct;
        private static ApolloOBJManager.ApolloSendBufferDelegate pOnSendBuffer = onSendBuffer;
        private static ApolloOBJManager.ApolloSendResultBufferDelegate pOnSendResultBuffer = onSendResultBuffer;
        private static ApolloOBJManager.ApolloSendResultStructBufferDelegate pOnSendResultStructBuffer = onSendResultStructBuffer;
        private static ApolloOBJManager.ApolloSendVoidMethodDelegate pOnSendVoidMethod = onSendVoidMethod;


        /// <summary>
        /// Signatures the native side calls through; LPStr marshals the method name and message as
        /// null-terminated ANSI strings, and parameter order and types must match the native
        /// callback types exactly.
        /// </summary>
        public delegate void ApolloSendMessageDelegate(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, [MarshalAs(UnmanagedType.LPStr)] string param);
        public delegate void ApolloSendStructDelegate(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, System.IntPtr param);
        public delegate void ApolloSendResultDelegate(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, int result);
        public delegate void ApolloSendResultStructDelegate(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, System.IntPtr resultBuffer, int size);
        public delegate void ApolloSendBufferDelegate(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, System.IntPtr buffer, int size);
        public delegate void ApolloSendResultBufferDelegate(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, int result, System.IntPtr buffer, int size);
        public delegate void ApolloSendResultStructBufferDelegate(ulong objectId, [MarshalAs(UnmanagedType.LPStr)] string function, System.IntPtr resultBuffer, int resultSize, System.IntPtr buffer, int size);
        public delegate void ApolloSendVoidMethodDelegate(ulong objectId, int methodId);

        /// <summary>
        /// Marks methods that native code calls back into; Mono and IL2CPP ahead-of-time builds
        /// recognize an attribute with this name, so the type argument is accepted but not stored.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method)]
        public sealed class MonoPInvokeCallbackAttribute : Attribute
        {
            public MonoPInvokeCallbackAttribute(Type t) { }
        }

    }
}
