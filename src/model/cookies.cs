namespace prilerel.model
{
    /// <summary>
    /// The session cookie kept by storage. Its one column is the cookie's value.
    /// </summary>
    public class cookies
    {
        public string value { get; set; }
    }
}
