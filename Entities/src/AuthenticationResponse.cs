/*
 * Defines the result objects sent back to callers. One is an authentication result that carries a
 * token, retention data, the user's identity and owned items. The others are a general response
 * with success, message and status code, and a generic variant that adds a typed result.
 */
namespace Entities
{
    public class AuthenticationResponse
    {
        public string Token { get; set; }

        public UserRetention Retention { get; set; }

        public bool Success { get; set; }

        public string Message { get; set; }

        public string UserName { get; set; }

        public int UserId { get; set; }

        public UserItem[] Items { get; set; }

        /// <summary>
        /// Leaves Success false and every reference null. This suits a failed result or
        /// deserialization.
        /// </summary>
        public AuthenticationResponse()
        {
        }

        /// <summary>
        /// Each constructor that takes a token sets Success to true. This overload leaves UserName
        /// null.
        /// </summary>
        public AuthenticationResponse(string token, UserRetention retention, int userId)
        {
            Retention = retention;
            Token = token;
            Success = true;
            UserId = userId;
        }

        public AuthenticationResponse(string token, UserRetention retention, int userId, UserItem[] items) : this(token, retention, userId)
        {
            Items = items;
        }

        public AuthenticationResponse(string token, UserRetention retention, string userName, int userId)
        {
            Retention = retention;
            Token = token;
            Success = true;
            UserName = userName;
            UserId = userId;
        }

        /// <summary>
        /// Chains to the four-argument constructor, which already sets retention, token, success,
        /// name and id. Items is the only value this overload adds.
        /// </summary>
        public AuthenticationResponse(string token, UserRetention retention, string userName, int userId, UserItem[] items) : this(token, retention, userName, userId)
        {
            Retention = retention;
            Token = token;
            Success = true;
            UserName = userName;
            UserId = userId;
            Items = items;
        }
    }

    /// <summary>
    /// None is the zero value, so a Response whose StatusCode is never set reports None.
    /// </summary>
    public enum ResponseStatusCode
    {
        None,
        Duplicate,
        Invalid,
        NonExistent,
        NotPrivileged,
        MaximumPuzzleQuotaReached
    }

    public class Response
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public ResponseStatusCode StatusCode { get; set; }
    }

    /// <summary>
    /// Adds a typed payload to Response. Result is default(T) until it is assigned.
    /// </summary>
    public class GenericResponse<T> : Response
    {
        public T Result { get; set; }
    }
}
