namespace Facebook.Unity
{
    using System.Collections.Generic;

    /// <summary>
    /// Result interface for sending an app request.
    /// </summary>
    public interface IAppRequestResult : IResult
    {
        /// <summary>
        /// Gets the request id.
        /// </summary>
        /// <value>The request id.</value>
        string RequestID { get; }

        /// <summary>
        /// Gets to.
        /// </summary>
        /// <value>To.</value>
        IEnumerable<string> To { get; }
    }
}
