/*
 * Checks how ApolloOBJManager routes callbacks that the native gcloud_stub_send_* calls raise.
 * Each test registers fresh Receivers, which record every handled callback as a string in a
 * thread-safe queue, along with the id of the thread that delivered it. After firing the native
 * calls, each test uses WaitFor to poll until the expected count arrives or five seconds pass. It
 * then compares the recorded strings, in order, with an expected list covering routing by id, all
 * eight forms, the thread that delivers them, and what happens to bad input.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Apollo;
using Xunit;
using static Tests.GcloudStub;

namespace Tests
{
    /// <summary>
    /// The manager is a singleton whose pump thread lives for the whole run, so every test that
    /// touches it stays in this one class and runs in turn.
    /// </summary>
    public class ApolloOBJManagerTests
    {
        /// <summary>
        /// Handler names are the function strings the tests send; a name with no matching method,
        /// such as NoSuchHandler, is expected to be dropped.
        /// </summary>
        private class Receiver : ApolloOBJ
        {
            /// <summary>
            /// A ConcurrentQueue, because the delivering thread enqueues while the test thread
            /// counts and snapshots it.
            /// </summary>
            public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
            /// <summary>
            /// Overwritten on each callback, so it holds the thread of the latest delivery.
            /// </summary>
            public int DeliveryThread;

            private void Note(string what)
            {
                DeliveryThread = Environment.CurrentManagedThreadId;
                Received.Enqueue(what);
            }

            private void OnMessage(string param) { Note("message " + param); }
            private void OnStruct(IntPtr param) { Note("struct " + param.ToInt64()); }
            private void OnResult(int result) { Note("result " + result); }
            private void OnResultStruct(Result result) { Note("result-struct " + result.ErrorCode); }
            private void OnBuffer(byte[] data) { Note("buffer " + Encoding.UTF8.GetString(data)); }
            private void OnResultBuffer(int result, byte[] data) { Note("result-buffer " + result + " " + Encoding.UTF8.GetString(data)); }
            private void OnResultStructBuffer(Result result, byte[] data) { Note("result-struct-buffer " + result.ErrorCode + " " + Encoding.UTF8.GetString(data)); }
            public override void PerformVoidMethodWithId(int methodId) { Note("void " + methodId); }
        }

        /// <summary>
        /// A fresh receiver per test keeps callbacks from other tests out of its queue;
        /// registration is what gives it an OBJ_ID.
        /// </summary>
        private static Receiver Register()
        {
            Receiver receiver = new Receiver();
            ApolloOBJManager.Ins.RegApolloOBJ(receiver);
            return receiver;
        }

        /// <summary>
        /// Waits, for five seconds at the most, until the receiver holds count callbacks.
        /// </summary>
        private static string[] WaitFor(Receiver receiver, int count)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (receiver.Received.Count < count && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(5);
            }
            // The snapshot is returned even after a timeout, so a failing assertion shows exactly
            // which callbacks did arrive.
            return receiver.Received.ToArray();
        }

        private static byte[] Encoded(ErrorCode code)
        {
            byte[] data;
            // Fails the test at once if Encode threw; the result is one big-endian int, for
            // example 00 00 00 03 for InnerError, which is why callers pass a length of 4.
            Assert.True(new Result(code).Encode(out data));
            return data;
        }

        [Fact]
        public void CallbacksAreQueuedAndDeliveredByThePumpThread()
        {
            Receiver receiver = Register();

            gcloud_stub_send_message(receiver.OBJ_ID, "OnMessage", "queued");

            Assert.Equal(new[] { "message queued" }, WaitFor(receiver, 1));
            // The delivering thread must differ from the test thread, which shows the native call
            // only queues the callback and another thread runs it.
            Assert.NotEqual(Environment.CurrentManagedThreadId, receiver.DeliveryThread);
        }

        [Fact]
        public void InitHandsTheInitializeInfoToTheNativeSide()
        {
            // Init is expected to report Success for game id 1001 and key "demo-key".
            Assert.Equal(ErrorCode.Success, ApolloOBJManager.Ins.Init(1001, "demo-key").ErrorCode);
        }

        [Fact]
        public void RegisteredObjectsGetDistinctIdsAndOnlyTheirOwnCallbacks()
        {
            Receiver first = Register();
            Receiver second = Register();

            Assert.NotEqual(0ul, first.OBJ_ID);
            Assert.NotEqual(0ul, second.OBJ_ID);
            Assert.NotEqual(first.OBJ_ID, second.OBJ_ID);
            // Sending to the second receiver first shows that delivery goes by id, not by send or
            // registration order: each receiver gets exactly its own message.
            gcloud_stub_send_message(second.OBJ_ID, "OnMessage", "for second");
            gcloud_stub_send_message(first.OBJ_ID, "OnMessage", "for first");
            Assert.Equal(new[] { "message for first" }, WaitFor(first, 1));
            Assert.Equal(new[] { "message for second" }, WaitFor(second, 1));
        }

        [Fact]
        public void EachCallbackFormReachesTheNamedHandlerWithItsValues()
        {
            Receiver receiver = Register();
            ulong id = receiver.OBJ_ID;
            byte[] text = Encoding.UTF8.GetBytes("zone");

            gcloud_stub_send_message(id, "OnMessage", "hello");
            gcloud_stub_send_result(id, "OnResult", -7);
            gcloud_stub_send_result_struct(id, "OnResultStruct", Encoded(ErrorCode.InnerError), 4);
            gcloud_stub_send_struct(id, "OnStruct", new IntPtr(0x1234));
            gcloud_stub_send_buffer(id, "OnBuffer", text, text.Length);
            gcloud_stub_send_result_buffer(id, "OnResultBuffer", 42, text, text.Length);
            gcloud_stub_send_result_struct_buffer(id, "OnResultStructBuffer", Encoded(ErrorCode.InvalidArgument), 4, text, text.Length);
            gcloud_stub_send_void_method(id, 9);

            // The expected list follows the send order, so the forms must be delivered in the
            // order they were queued; the struct 0x1234 prints as its decimal value 4660.
            Assert.Equal(new[]
            {
                "message hello",
                "result -7",
                "result-struct InnerError",
                "struct " + 0x1234,
                "buffer zone",
                "result-buffer 42 zone",
                "result-struct-buffer InvalidArgument zone",
                "void 9"
            }, WaitFor(receiver, 8));
        }

        [Fact]
        public void UnknownTargetsAreDroppedAndMissingResultsHandled()
        {
            Receiver receiver = Register();
            ulong id = receiver.OBJ_ID;
            byte[] text = Encoding.UTF8.GetBytes("x");

            // ulong.MaxValue is expected not to be a registered id, so this message reaches no
            // receiver.
            gcloud_stub_send_message(ulong.MaxValue, "OnMessage", "nobody");
            gcloud_stub_send_message(id, "NoSuchHandler", "dropped");
            gcloud_stub_send_result_struct(id, "OnResultStruct", Encoded(ErrorCode.InnerError), 4);
            // Result.Decode fails on a null buffer or on one shorter than four bytes. Of these
            // four sends with a null or cut-short result buffer, the expected list holds a single
            // "result-struct Unknown" and no result-struct-buffer entry, so the rest must not
            // reach a handler.
            gcloud_stub_send_result_struct(id, "OnResultStruct", null, 0);
            gcloud_stub_send_result_struct(id, "OnResultStruct", new byte[] { 0, 1 }, 2);
            gcloud_stub_send_result_struct_buffer(id, "OnResultStructBuffer", null, 0, text, text.Length);
            gcloud_stub_send_result_struct_buffer(id, "OnResultStructBuffer", new byte[] { 0 }, 1, text, text.Length);
            // A null buffer of length 0 is expected to arrive as an empty array, which gives
            // "buffer " with nothing after the space.
            gcloud_stub_send_buffer(id, "OnBuffer", null, 0);
            // Sent last, so that with in-order delivery its arrival means every earlier send was
            // either delivered or dropped.
            gcloud_stub_send_message(id, "OnMessage", "last");

            Assert.Equal(new[]
            {
                "result-struct InnerError",
                "result-struct Unknown",
                "buffer ",
                "message last"
            }, WaitFor(receiver, 4));
        }
    }
}
