using System.Runtime.InteropServices;

namespace CommonModule
{
    public static class NativeMethods
    {
        /// <summary>
        /// Guards the calls into the native server library, which is not thread-safe.
        /// </summary>
        public static readonly object SynchronisationObject = new object();

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        public static extern bool InitServer();
    }
}
