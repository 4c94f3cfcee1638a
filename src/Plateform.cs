namespace ZalreLia.Utilities
{
    /// <summary>
    /// The stores' platforms; Other is any platform without a store of its own.
    /// </summary>
    public enum Plateform
    {
        Android,
        Amazon,
        IOS,
        TVOS_IOS,
        TIZEN,
        Other
    }
}
