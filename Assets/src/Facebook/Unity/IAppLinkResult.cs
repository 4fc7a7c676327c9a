namespace Facebook.Unity
{
    using System.Collections.Generic;

    /// <summary>
    /// Result interface for getting the applink.
    /// </summary>
    public interface IAppLinkResult : IResult
    {
        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <value>The URL.</value>
        string Url { get; }

        /// <summary>
        /// Gets the target URL.
        /// </summary>
        /// <value>The target URL.</value>
        string TargetUrl { get; }

        /// <summary>
        /// Gets the referer data.
        /// </summary>
        /// <value>The referer data.</value>
        string Ref { get; }

        /// <summary>
        /// Gets any extra data that was part of the applink.
        /// </summary>
        /// <value>The extras.</value>
        IDictionary<string, object> Extras { get; }
    }
}
