/*
 * Declares the calls a book module makes into its native server library, with results returned
 * through ref parameters. The one concrete member starts that server while holding a shared lock.
 */
using System;

namespace CommonModule
{
    /// <summary>
    /// A book's access to its native server library; each book module forwards these members to
    /// its own imports.
    /// </summary>
    public abstract class CommonBooksManager
    {
        public abstract bool BEndServer();

        public abstract bool BGetNextChapterParentID(ref int position, ref UInt32 ID);

        public abstract bool BBookSearch(string phrase, ref bool needReindex);

        public abstract bool BGetNextBookSearchResult(ref int position, ref BookSearchResult result);

        public abstract void BDeleteBookSearchResults();

        public abstract void BRebuildIndex();

        public abstract void BBreakIndexing();

        public abstract bool BGetIndexingProgress(ref int type, ref int position, ref int maxPosition);

        public abstract int BOOKID { get; }

        public abstract string AssemblyName { get; }

        public static bool SynchronizedInitServer()
        {
            // Locking on the same object that NativeMethods exposes means this initialisation
            // cannot overlap any other native call made under that lock.
            lock (NativeMethods.SynchronisationObject)
            {
                return NativeMethods.InitServer();
            }
        }
    }
}
