/*
 * Implements IPackable, IUnpackable and ITdir the way a caller would, then uses them to check that
 * the contracts can be met from outside the library. Packet packs and unpacks one byte through a
 * shared buffer and cursor, and Tdir raises its own events from its methods.
 */
using Apollo;
using ApolloTdr;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A caller's own implementations of the library's contracts, used as a caller would.
    /// </summary>
    public class ContractTests
    {
        private class Packet : IPackable, IUnpackable
        {
            public byte Value;

            /// <summary>
            /// Writes one byte at used and advances it; size and useVarInt are not checked.
            /// </summary>
            public TdrError.ErrorType packTLV(ref byte[] buffer, int size, ref int used, bool useVarInt)
            {
                buffer[used++] = Value;
                return TdrError.ErrorType.TDR_NO_ERROR;
            }

            /// <summary>
            /// Reads the byte at used and advances the same cursor, so the caller must reset used
            /// between packing and unpacking.
            /// </summary>
            public TdrError.ErrorType unpackTLV(ref byte[] buffer, int size, ref int used)
            {
                Value = buffer[used++];
                return TdrError.ErrorType.TDR_NO_ERROR;
            }
        }

        private class Tdir : ITdir
        {
            public event QueryAllHandler QueryAllEvent;
            public event QueryTreeHandler QueryTreeEvent;
            public event QueryLeafHandler QueryLeafEvent;

            public bool Initialize(TdirInitInfo initInfo) { return initInfo != null; }
            public int QueryTree(int treeId) { QueryTreeEvent?.Invoke(new Result(ErrorCode.Success), new TreeInfo()); return 0; }
            public int QueryLeaf(int treeId, int leafId) { QueryLeafEvent?.Invoke(new Result(ErrorCode.Success), new NodeWrapper()); return 0; }
            /// <summary>
            /// Update raises QueryAllEvent with Result.Unknown, which the test then observes.
            /// </summary>
            public void Update() { QueryAllEvent?.Invoke(Result.Unknown, new TreeCollection()); }
            public bool IsConnected() { return false; }
        }

        [Fact]
        public void CallersCanImplementAndUseTheContracts()
        {
            byte[] buffer = new byte[1];
            int used = 0;
            Assert.Equal(TdrError.ErrorType.TDR_NO_ERROR, new Packet { Value = 5 }.packTLV(ref buffer, 1, ref used, false));
            Packet read = new Packet();
            used = 0;
            Assert.Equal(TdrError.ErrorType.TDR_NO_ERROR, read.unpackTLV(ref buffer, 1, ref used));
            Assert.Equal(5, read.Value);

            ITdir tdir = new Tdir();
            // seen starts at Success, so finding Unknown afterwards proves the handler ran during
            // Update.
            ErrorCode seen = ErrorCode.Success;
            tdir.QueryAllEvent += (result, trees) => seen = result.ErrorCode;
            Assert.True(tdir.Initialize(new TdirInitInfo()));
            tdir.Update();
            Assert.Equal(ErrorCode.Unknown, seen);
        }
    }
}
