/*
 * Carries the plugin name, game id and game key that Init encodes for native initialization.
 */
namespace Apollo
{
    public class InitializeInfo : ApolloBufferBase
    {
        public string PluginName;
        public long GameId;
        public string GameKey;
        public InitializeInfo(long gameId, string gameKey)
        {
            GameId = gameId;
            GameKey = gameKey;
        }
        //序列化输出流
        public override void WriteTo(ApolloBufferWriter writer)
        {
            // Writes PluginName, GameId, GameKey in the order ReadFrom reads them; the constructor
            // leaves PluginName unset.
            writer.Write(PluginName);
            writer.Write(GameId);
            writer.Write(GameKey);
        }

        //反序列化输入流
        public override void ReadFrom(ApolloBufferReader reader)
        {
            reader.Read(ref PluginName);
            
            reader.Read(ref GameId);
            reader.Read(ref GameKey);
        }
    }
}
