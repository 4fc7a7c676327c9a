namespace Facebook.Unity
{
    /// <summary>
    /// Facebook delegate for future callbacks.
    /// </summary>
    /// <typeparam name="T">Any type that implements IResult</typeparam>
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
