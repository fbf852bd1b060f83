using System;
using System.Runtime.InteropServices;

namespace CommonModule
{
    /// <summary>
    /// One result of the native server's book search; the strings belong to the server until
    /// DeleteBookSearchResults.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BookSearchResult
    {
        private IntPtr _url;
        private IntPtr _title;
        public int Score;

        public char[] UrlPtr
        {
            get { return Marshal.PtrToStringAnsi(_url).ToCharArray(); }
        }

        public char[] TitlePtr
        {
            get { return Marshal.PtrToStringAnsi(_title).ToCharArray(); }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ChapterInfo
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MultimediaInfo
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SCryptoDate
    {
    }
}
