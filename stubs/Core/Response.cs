// Stand-in for the maker's core library: the result wrapper returned by services and providers.
using Prireto.Common.Core.Enums;

namespace Prireto.Common.Core;

public class Response<T>
{
    private Response(ResponseLevel level, T value, string message, string caller)
    {
        ResponseLevel = level;
        Value = value;
        Message = message;
        Caller = caller;
    }

    public ResponseLevel ResponseLevel { get; }

    /// <summary>True only for Success; Info and Warning carry a value but are not successes.</summary>
    public bool IsSuccess => ResponseLevel == ResponseLevel.Success;

    public T Value { get; }

    public string Message { get; }

    /// <summary>Name of the member that built the response.</summary>
    public string Caller { get; }

    public static Response<T> Success(T value, string message = "", string caller = "") =>
        new(ResponseLevel.Success, value, message, caller);

    public static Response<T> Info(T value, string message) => new(ResponseLevel.Info, value, message, "");

    public static Response<T> Warning(T value, string message) => new(ResponseLevel.Warning, value, message, "");

    public static Response<T> Error(string message, string caller = "") =>
        new(ResponseLevel.Error, default, message, caller);
}
