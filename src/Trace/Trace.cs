namespace NET2CsSQL.Trace
{
    /// <summary>
    /// One progress event: the request, its message and whether it failed.
    /// </summary>
    public class Trace
    {
        public bool IsInError { get; set; }
        public string Request { get; set; }
        public string Value { get; set; }
    }
}
