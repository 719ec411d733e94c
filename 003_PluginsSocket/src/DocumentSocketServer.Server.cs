namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        /// <summary>
        /// The cache key of a process: its file name in upper case (the keys of _mapProcessNames).
        /// </summary>
        public static string GetProcessName(string processName)
        {
            return Path.GetFileName(processName)?.ToUpperInvariant();
        }

        private void EnsureServerRunning()
        {
            throw new NotImplementedException("issue 4");
        }
    }
}
