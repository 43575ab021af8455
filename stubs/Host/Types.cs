// Stand-in for the host's library: the result type of operations and the {ID, Name} list item.
namespace MicroIO.Core.Types
{
    public class Result
    {
        public bool Ok { get; set; }
        public string Message { get; set; }

        public static Result NewOk(string message) => new Result { Ok = true, Message = message };

        public static Result NewOk() => NewOk("");

        public static Result Error(string message) => new Result { Ok = false, Message = message };

        public static Result<T> NewOk<T>(T value) => Result<T>.NewOk(value, "");

        public static Result<T> NewOk<T>(T value, string message) => Result<T>.NewOk(value, message);

        public static Result<T> Error<T>(string message) => Result<T>.Error(message);
    }

    public class NamedItem
    {
        public long ID { get; set; }
        public string Name { get; set; }
    }

    public class Result<T> : Result
    {
        public T Value { get; set; }

        public static Result<T> NewOk(T value, string message) => new Result<T> { Ok = true, Value = value, Message = message };

        public static new Result<T> Error(string message) => new Result<T> { Ok = false, Message = message };

        public Result ToResult() => new Result { Ok = Ok, Message = Message };
    }
}
