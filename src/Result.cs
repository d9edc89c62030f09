using System.Net.Http.Json;
using System.Text.Json;

namespace Website.Client;

/// <summary>
/// Result helper type, similar to Either as found in Haskell/F#, allows a function to encode success or failure cases in the return type
/// </summary>
public struct Result<T> : IComparable<Result<T>>, IEquatable<Result<T>>
{
    /// <summary>
    /// default(Result&lt;T&gt;) keeps state Invalid, which is neither success nor failure.
    /// </summary>
    private readonly T data = default!;
    private readonly Exception exception = default!;
    private readonly ResultState state = ResultState.Invalid;

    public Result(T data)
    {
        state = ResultState.Invalid;
        this.data = data;
        exception = null!;
        state = ResultState.Success;
    }

    public Result(Exception ex)
    {
        state = ResultState.Invalid;
        data = default!;
        exception = ex;
        state = ResultState.Failure;
    }

    /// <summary>
    /// Lets a method returning Result&lt;T&gt; return a plain T.
    /// </summary>
    public static implicit operator Result<T>(T data)
    {
        return new Result<T>(data);
    }

    /// <summary>
    /// If the result is Success, call the supplied action function
    /// </summary>
    public void IfSuccess(Action<T> action)
    {
        if (IsSuccess)
        {
            action.Invoke(data);
        }
    }

    /// <summary>
    /// If the result is Success call the supplied async function
    /// </summary>
    public async Task IfSuccessAsync(Func<T, Task> function)
    {
        if (IsSuccess)
        {
            await function.Invoke(data);
        }
    }

    /// <summary>
    /// If the result is Failure, return the supplied default
    /// </summary>
    public T IfFail(T defaultValue)
    {
        // An Invalid result is not a failure, so it returns data, which is default(T).
        if (!IsFail)
        {
            return data;
        }
        else
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// If the result is Failure, call the supplied action function
    /// </summary>
    public void IfFail(Action<Exception> action)
    {
        if (IsFail)
        {
            action.Invoke(exception);
        }
    }

    /// <summary>
    /// If the result is Failure, call the supplied function to get the default value
    /// </summary>
    public T IfFail(Func<Exception, T> function)
    {
        if (!IsFail)
        {
            return data;
        }
        else
        {
            return function.Invoke(exception);
        }
    }

    public async Task<T> IfFailAsync(Func<Exception, Task<T>> function)
    {
        return IsFail ? await function.Invoke(exception) : data;
    }

    /// <summary>
    /// Is the result Success?
    /// </summary>
    public bool IsSuccess => state == ResultState.Success;

    /// <summary>
    /// Is the result Failure?
    /// </summary>
    public bool IsFail => state == ResultState.Failure;

    /// <summary>
    /// In this match function, supply two functions that take the inner type as argument and return a single value
    /// If the function is Success, then the success function is called
    /// If the function is Failure, then the failure function is called
    /// </summary>
    public R Match<R>(Func<T, R> success, Func<Exception, R> failure)
    {
        // Invalid goes to the failure function with a null exception.
        return IsSuccess ? success(data) : failure(exception);
    }

    /// <summary>
    /// If the result is Success, apply the supplied function to the resultant value. Otherwise return a result with the same error.
    /// </summary>
    public Result<B> Map<B>(Func<T, B> function)
    {
        // Invalid maps to a Failure result carrying a null exception.
        if (!IsSuccess)
        {
            return new Result<B>(exception);
        }

        return new Result<B>(function.Invoke(data));
    }

    /// <summary>
    /// Only this result's state is checked. Any Failure or Invalid compares as 0. A Success
    /// compares values only if T implements IComparable&lt;T&gt;, otherwise 0.
    /// </summary>
    public int CompareTo(Result<T> other)
    {
        return state switch
        {
            ResultState.Invalid => 0,
            ResultState.Failure => 0,
            ResultState.Success => (data as IComparable<T>)?.CompareTo(other.data) ?? 0,
            _ => 0,
        };
    }

    /// <summary>
    /// Invalid is never equal, even to another Invalid. A Success equals only when T implements
    /// IEquatable&lt;T&gt;.
    /// </summary>
    public bool Equals(Result<T> other)
    {
        return state switch
        {
            ResultState.Invalid => false,
            ResultState.Failure => exception?.Equals(other.exception) ?? false,
            ResultState.Success => (data as IEquatable<T>)?.Equals(other.data) ?? false,
            _ => false,
        };
    }

    public override string ToString()
    {
        return state switch
        {
            ResultState.Invalid => "Invalid",
            ResultState.Failure => exception?.ToString(),
            ResultState.Success => data?.ToString(),
            _ => "Unknown state",
        };
    }

    public static bool operator <(Result<T> a, Result<T> b) { return a.CompareTo(b) < 0; }
    public static bool operator >(Result<T> a, Result<T> b) { return a.CompareTo(b) > 0; }
    public static bool operator <=(Result<T> a, Result<T> b) { return a.CompareTo(b) <= 0; }
    public static bool operator >=(Result<T> a, Result<T> b) { return a.CompareTo(b) >= 0; }
}

public static class ResultHelpers
{
    public static Result<T> GetResult<T>(Func<T> function)
    {
        try
        {
            // Any exception from the function becomes a Failure instead of propagating.
            return new Result<T>(function.Invoke());
        }
        catch (Exception ex)
        {
            return new Result<T>(ex);
        }
    }

    public static async Task<Result<T>> GetResultAsync<T>(Func<Task<T>> asyncFunction)
    {
        try
        {
            var data = await asyncFunction.Invoke();
            return new Result<T>(data);
        }
        catch (Exception ex)
        {
            return new Result<T>(ex);
        }
    }
}

public static class HttpExtensions
{
    /// <summary>
    /// The class constraint lets null stand for failure. Null is returned on a non-success status,
    /// on any exception, and for a JSON "null" body.
    /// </summary>
    public static async Task<T?> GetJsonOrNull<T>(this HttpClient http, string url) where T : class
    {
        try
        {
            var response = await http.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<T>();
            }
            else
            {
                return null;
            }
        }
        catch
        {
            return null;
        }
    }

    public static async Task<Result<T>> GetJsonResult<T>(this HttpClient http, string url)
    {
        // GetFromJsonAsync throws on a non-success status, so HTTP errors also end as Failure.
        return await ResultHelpers.GetResultAsync(async () => await http.GetFromJsonAsync<T>(url));
    }

    /// <summary>
    /// Return the string content ofGet response, or null if the request failed
    /// </summary>
    public static async Task<string?> GetStringOrNull(this HttpClient http, string url)
    {
        try
        {
            var response = await http.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }
            else
            {
                return null;
            }
        }
        catch
        {
            return null;
        }
    }

    public static async Task<Result<string>> GetStringResult(this HttpClient http, string url)
    {
        return await ResultHelpers.GetResultAsync(async () => await http.GetStringAsync(url));
    }

    public static async Task<Result<HttpResponseMessage>> GetResult(this HttpClient http, string url)
    {
        try
        {
            var response = await http.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                // On success the caller owns the response and must dispose it.
                return new Result<HttpResponseMessage>(response);
            }
            else
            {
                // A failing response is disposed here because only the exception reaches the
                // caller.
                response.Dispose();
                return new Result<HttpResponseMessage>(new Exception($"Get from {url} failed."));
            }
        }
        catch (Exception ex)
        {
            return new Result<HttpResponseMessage>(ex);
        }
    }
}
