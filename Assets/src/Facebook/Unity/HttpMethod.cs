/*
 * HTTP verbs a Facebook request can use: GET, POST or DELETE.
 */
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}
