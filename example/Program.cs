/*
 * Runs a console walk-through that initializes the manager with a game id and key, registers one
 * receiver, and then asks the native gcloud library to raise one callback of each of the eight
 * forms at that receiver's id. The receiver's handlers bump a shared Delivered counter, and Main
 * polls it for up to five seconds, exiting with 1 if fewer than eight arrived. It then serializes
 * a DirCSGetInfoReq with protobuf, frames it as the body of a ClientHead, prints the bytes and
 * parses them back. Exit code 2 means bad arguments and 0 means success.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Apollo;
using ProtoBuf;
using ralberex.Msg;

namespace Example
{
    /// <summary>
    /// Runs each job of the library once: init, registration, the eight callback forms (raised
    /// through the gcloud stand-in) and a framed directory message.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Prints what each callback form hands it.
        /// </summary>
        private class Receiver : ApolloOBJ
        {
            /// <summary>
            /// Handlers increment this with Interlocked and Main reads it with Volatile.Read,
            /// because the two sides may run on different threads.
            /// </summary>
            public int Delivered;

            private void Print(string line)
            {
                Console.WriteLine(line);
                Interlocked.Increment(ref Delivered);
            }

            /// <summary>
            /// Each private handler's name matches the function string passed to the matching
            /// gcloud_stub_send_* call in Main; nothing in this file calls them directly.
            /// </summary>
            private void OnMessage(string param) { Print("message: " + param); }
            /// <summary>
            /// The pointer is only printed and never dereferenced; Main passes the text length as
            /// its value, so the text "hi" prints 0x2.
            /// </summary>
            private void OnStruct(IntPtr param) { Print("struct: pointer 0x" + param.ToString("x")); }
            private void OnResult(int result) { Print("result: " + result); }
            private void OnResultStruct(Result result) { Print("result struct: " + result.ErrorCode); }
            private void OnBuffer(byte[] data) { Print("buffer: " + Encoding.UTF8.GetString(data)); }
            private void OnResultBuffer(int result, byte[] data) { Print("result " + result + " with buffer: " + Encoding.UTF8.GetString(data)); }
            private void OnResultStructBuffer(Result result, byte[] data) { Print("result struct " + result.ErrorCode + " with buffer: " + Encoding.UTF8.GetString(data)); }
            /// <summary>
            /// The void form carries no function name; it reaches this override with Main's text
            /// length as the method id.
            /// </summary>
            public override void PerformVoidMethodWithId(int methodId) { Print("void method: " + methodId); }
        }

        private const string Gcloud = "gcloud";

        /// <summary>
        /// Each entry point takes the receiver's OBJ_ID and a handler name; the struct-result forms
        /// also take the encoded Result bytes and their length.
        /// </summary>
        [DllImport(Gcloud)] private static extern void gcloud_stub_send_message(ulong objectId, string function, string param);
        [DllImport(Gcloud)] private static extern void gcloud_stub_send_struct(ulong objectId, string function, IntPtr param);
        [DllImport(Gcloud)] private static extern void gcloud_stub_send_result(ulong objectId, string function, int result);
        [DllImport(Gcloud)] private static extern void gcloud_stub_send_result_struct(ulong objectId, string function, byte[] resultBuffer, int resultLen);
        [DllImport(Gcloud)] private static extern void gcloud_stub_send_buffer(ulong objectId, string function, byte[] buffer, int len);
        [DllImport(Gcloud)] private static extern void gcloud_stub_send_result_buffer(ulong objectId, string function, int result, byte[] buffer, int len);
        [DllImport(Gcloud)] private static extern void gcloud_stub_send_result_struct_buffer(ulong objectId, string function, byte[] resultBuffer, int resultLen, byte[] buffer, int len);
        [DllImport(Gcloud)] private static extern void gcloud_stub_send_void_method(ulong objectId, int methodId);

        public static int Main(string[] args)
        {
            long gameId;
            // The game id, the key and the text are all required, and the first argument must
            // parse as a long, so "abc key hi" also returns 2.
            if (args.Length < 3 || !long.TryParse(args[0], out gameId))
            {
                Console.Error.WriteLine("usage: Example <gameId> <gameKey> <text>");
                return 2;
            }
            string gameKey = args[1];
            string text = args[2];

            // Init's Result is printed, not checked, so the run continues even when it reports an
            // error.
            Console.WriteLine("Init: " + ApolloOBJManager.Ins.Init(gameId, gameKey).ErrorCode);

            Receiver receiver = new Receiver();
            ApolloOBJManager.Ins.RegApolloOBJ(receiver);
            Console.WriteLine("Registered receiver with OBJ_ID " + receiver.OBJ_ID);

            ulong id = receiver.OBJ_ID;
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            byte[] result;
            // Encoding writes the code as one big-endian int, so InnerError becomes the four bytes
            // 00 00 00 03; Encode's return value is not checked.
            new Result(ErrorCode.InnerError).Encode(out result);
            // One call per form, eight in all, matching the count of 8 awaited below.
            gcloud_stub_send_message(id, "OnMessage", text);
            gcloud_stub_send_struct(id, "OnStruct", new IntPtr(text.Length));
            gcloud_stub_send_result(id, "OnResult", text.Length);
            gcloud_stub_send_result_struct(id, "OnResultStruct", result, result.Length);
            gcloud_stub_send_buffer(id, "OnBuffer", bytes, bytes.Length);
            gcloud_stub_send_result_buffer(id, "OnResultBuffer", text.Length, bytes, bytes.Length);
            gcloud_stub_send_result_struct_buffer(id, "OnResultStructBuffer", result, result.Length, bytes, bytes.Length);
            gcloud_stub_send_void_method(id, text.Length);
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 10 ms for at most 5 s; Volatile.Read makes increments from the
            // delivering thread visible here.
            while (Volatile.Read(ref receiver.Delivered) < 8 && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            if (receiver.Delivered < 8)
            {
                Console.WriteLine("Only " + receiver.Delivered + " of the 8 callbacks were delivered");
                // Environment.Exit ends the process at once with code 1, so the framing step does
                // not run.
                Environment.Exit(1);
            }

            byte[] framed;
            using (MemoryStream ms = new MemoryStream())
            {
                // The cast keeps the low 32 bits of gameId, so a gameId of 4294967297 gives a
                // client_version of 1.
                Serializer.Serialize(ms, new DirCSGetInfoReq { zone_type = RegZoneType.E_REG_ZONE_TYPE_ALL, client_version = (uint)gameId });
                // ToBytes puts the big-endian header in front of the protobuf body, and cmdId
                // records which message type the body holds.
                framed = new ClientHead { cmdId = (uint)DirCmd.DIR_CS_GET_INFO, body = ms.ToArray() }.ToBytes();
            }
            Console.WriteLine("Framed DirCSGetInfoReq: " + BitConverter.ToString(framed));
            // Get parses only the header; the body is handed to protobuf as its own stream because
            // the header is not protobuf.
            ClientHead head = ClientHead.Get(framed);
            DirCSGetInfoReq req = Serializer.Deserialize<DirCSGetInfoReq>(new MemoryStream(head.body));
            // bodyLen and magic are never set by Main, so they show what ToBytes wrote into the
            // header.
            Console.WriteLine("Read back: cmdId " + (DirCmd)head.cmdId + ", bodyLen " + head.bodyLen + ", magic 0x" + head.magic.ToString("X")
                + ", zone_type " + req.zone_type + ", client_version " + req.client_version);

            return 0;
        }
    }
}
