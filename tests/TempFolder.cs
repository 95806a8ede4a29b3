namespace BackEnd.Tests
{
    /// <summary>
    /// A new folder under the system's temporary folder, deleted at the end of the test.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public string Folder { get; } = Directory.CreateTempSubdirectory("backend-").FullName;

        public string File(string sName) => Path.Combine(Folder, sName);

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
