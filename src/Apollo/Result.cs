namespace Apollo
{
    /// <summary>
    /// The outcome that the native library reports, written and read as one int.
    /// </summary>
    public class Result : ApolloBufferBase
    {
        public ErrorCode ErrorCode;

        public Result(ErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// A new Result on every read: the callbacks decode into the instance they get, so a
        /// shared one would carry the last decoded code into every later unknown result.
        /// </summary>
        public static Result Unknown
        {
            get { return new Result(ErrorCode.Unknown); }
        }

        public override void WriteTo(ApolloBufferWriter writer)
        {
            writer.Write((int)ErrorCode);
        }

        public override void ReadFrom(ApolloBufferReader reader)
        {
            int code = 0;
            reader.Read(ref code);
            ErrorCode = (ErrorCode)code;
        }
    }
}
