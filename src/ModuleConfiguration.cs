/*
 * Registers a book as a plugin module with the host. ModuleConfiguration fills in the plugin
 * metadata and answers full-text search queries, while InternaBooksManager forwards the common
 * book-manager calls to native exports of server_dll. For a search, the code first makes sure the
 * native server is started. Then, under the shared NativeMethods lock, it runs the native search,
 * walks the results one by one, turns each into a labelled SearchHit with a link, and frees the
 * native result set. Two reserved queries change this path: "$reinit$" stops and restarts the
 * server, and "$reindex$" opens the index-rebuild dialog. Server start and stop run on worker
 * threads while the calling thread keeps pumping window messages until they finish.
 */
using Books.Common;
using Books.Common.HelperClasses;
using CommonModule;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;

namespace InternaModule
{
    /// <summary>
    /// Adapter that satisfies CommonBooksManager by passing each overridden call straight to the
    /// matching native export, with arguments and return value unchanged; book identity comes from
    /// ModuleConfiguration's static fields.
    /// </summary>
    public class InternaBooksManager : CommonBooksManager
    {
        /// <summary>
        /// Native entry points; bool results and ref arguments pass through untouched, so the
        /// native side defines what true and each position value mean.
        /// </summary>
        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern bool EndServer();

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern bool GetNextChapterParentID(ref int position, ref uint ID);

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern bool GetNextChapterItem(int parentID, ref int pos, ref ChapterInfo chapter);

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern bool GetNextTable(ref int pos, ref MultimediaInfo info);

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern bool GetNextPicture(ref int pos, ref MultimediaInfo info);

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern bool GetNextMovie(ref int pos, ref MultimediaInfo info);

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern bool GetNextChapterHistory(ref int pos, string chapter, ref UInt32 time);

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern void SetBrowserWidth(int width);

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern void SetBrowserHeight(int height);

        /// <summary>
        /// Fills a native result set for the phrase and sets needReindex when the native side
        /// reports that the index needs rebuilding; the results are then read with
        /// GetNextBookSearchResult.
        /// </summary>
        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern bool BookSearch(String strPhrase, ref bool needReindex);

        /// <summary>
        /// Walked as a cursor in GetSearchHits: position starts at -1, is passed back by ref on
        /// each call, and the loop ends when this returns false.
        /// </summary>
        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern bool GetNextBookSearchResult(ref int position, ref BookSearchResult result);

        /// <summary>
        /// Releases the native result set; GetSearchHits calls it after the result walk, so no
        /// result is read after it.
        /// </summary>
        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern void DeleteBookSearchResults();

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern void RebuildIndex();

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern void BreakIndexing();

        [DllImport("update.dll", CharSet = CharSet.Ansi)]
        private static extern void GetbooksUpdate(ref SCryptoDate update);

        [DllImport("update.dll", CharSet = CharSet.Ansi)]
        private static extern void GetInternaRev(ref SCryptoDate rev, ref SCryptoDate validTo);

        [DllImport("server_dll", CharSet = CharSet.Ansi)]
        private static extern bool GetIndexingProgress(ref int type, ref int position, ref int maxPosition);

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern IntPtr FindFirstUrlCacheEntry(
            [MarshalAs(UnmanagedType.LPTStr)] string lpszUrlSearchPattern,
            IntPtr lpFirstCacheEntryInfo,
            out UInt32 lpdwFirstCacheEntryInfoBufferSize);

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern Int64 FindNextUrlCacheEntry(
            IntPtr hEnumHandle,
            IntPtr lpNextCacheEntryInfo,
            out UInt32 lpdwNextCacheEntryInfoBufferSize);

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern Int64 FindCloseUrlCache(IntPtr hEnumHandle);

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern Int64 DeleteUrlCacheEntry(string lpszUrlName);

        /// <summary>
        /// ModuleConfiguration.endServer treats true as "stopped" and clears its started flag from
        /// it.
        /// </summary>
        public override bool BEndServer()
        {
            return EndServer();
        }

        public override bool BGetNextChapterParentID(ref int position, ref UInt32 ID)
        {
            return GetNextChapterParentID(ref position, ref ID);
        }

        public override bool BBookSearch(string phrase, ref bool needReindex)
        {
            return BookSearch(phrase, ref needReindex);
        }

        public override bool BGetNextBookSearchResult(ref int position, ref BookSearchResult result)
        {
            return GetNextBookSearchResult(ref position, ref result);
        }

        public override void BDeleteBookSearchResults()
        {
            DeleteBookSearchResults();
        }

        public override void BRebuildIndex()
        {
            RebuildIndex();
        }

        public override void BBreakIndexing()
        {
            BreakIndexing();
        }

        public override bool BGetIndexingProgress(ref int type, ref int position, ref int maxPosition)
        {
            return GetIndexingProgress(ref type, ref position, ref maxPosition);
        }

        /// <summary>
        /// Read on each access, so a change to the static ModuleConfiguration.BOOKID shows up here.
        /// </summary>
        public override int BOOKID
        {
            get { return ModuleConfiguration.BOOKID; }
        }

        public override string AssemblyName
        {
            get { return ModuleConfiguration._name; }
        }
    }

    /// <summary>
    /// Host-facing description of the book module plus its search entry point; holds the one
    /// InternaBooksManager it uses and tracks whether the native server is running.
    /// </summary>
    public class ModuleConfiguration : PluginBase.AssemblyConfiguration
    {
        public static string _name = "Choroby wewnętrzne";
        /// <summary>
        /// Written only by startServer and endServer on worker threads, and read by GetSearchHits
        /// after startThread has waited for them to finish.
        /// </summary>
        private bool _serverIsStarted;
        public static int BOOKID = 1;
        /// <summary>
        /// Used only in HandleRequest, which does nothing while it is null.
        /// </summary>
        private Books.Common.MainModule mainModule;
        private string _bookName;

        private InternaBooksManager _commonBooksManager;

        /// <summary>
        /// Static, so shared by all instances: GetSearchHits locks on it to run one search at a
        /// time across instances, and clears it at the end of each query other than $reinit$.
        /// </summary>
        private static List<PluginBase.SearchHit> _staticResults = new List<PluginBase.SearchHit>();

        /// <summary>
        /// Fills the protected base AssemblyConfiguration fields that describe the module to the
        /// host; the large and extra-large icons share one bitmap.
        /// </summary>
        public ModuleConfiguration()
        {
            _assemblyName = _name;
            _isBookModule = true;
            _largeIcon = Images.interna2;
            _smallIcon = Images.Interna_16x16;
            _extraLargeIcon = Images.interna2;
            _bookName = "Choroby Wewnętrzne";
            _description = "„Choroby wewnętrzne”\npodręcznik multimedialny\noparty na zasadach EBM\npod redakcją\nprof. dr. hab. Jana Nowaka";
            _orderNr = 1;
            _moduleId = 4;
            _showInMainMenu = false;
            // Created once here, before any search, so GetSearchHits and endServer use it without
            // a null check.
            _commonBooksManager = new InternaBooksManager();
        }

        /// <summary>
        /// Forwards host requests only when a main module is set; otherwise the request is dropped.
        /// </summary>
        public override void HandleRequest(PluginBase.RequestType request)
        {
            if (mainModule != null)
                mainModule.HandleRequest(request);
        }

        public override PluginBase.BookMainPanel GetMainModule()
        {
            return null;
        }

        public override string GetLicenceString()
        {
            return Constants.license;
        }

        /// <summary>
        /// Cap on the number of description characters in a search label.
        /// </summary>
        private int MAX_DESC_LEN = 128; 

        /// <summary>
        /// Returns a new list on each call; an empty query only ensures the server is started and
        /// returns an empty list, and a server that still fails to start yields a single error hit.
        /// </summary>
        public override List<PluginBase.SearchHit> GetSearchHits(string query)
        {
            List<PluginBase.SearchHit> result = new List<PluginBase.SearchHit>();
            lock (_staticResults)
            {
                // Restarts the native server: the stop finishes before the start begins because
                // startThread waits for each, and the returned list stays empty.
                if (query.Equals("$reinit$"))
                {
                    startThread(endServer);
                    startThread(startServer);
                }
                else
                {
                    // Lazy start on the first query; startThread blocks until the attempt ends, so
                    // the check below sees its outcome.
                    if (!_serverIsStarted)
                    {
                        startThread(startServer);
                    }

                    if (_serverIsStarted)
                    {
                        if (query.Length > 0)
                        {
                            try
                            {
                                // Serialises native calls with other users of the shared lock,
                                // since the search result set lives on the native side between
                                // calls.
                                lock (NativeMethods.SynchronisationObject)
                                {
                                    if (query.Equals("$reindex$"))
                                    {
                                       // Modal, and the lock stays held until the dialog closes,
                                       // so other native calls wait during a rebuild.
                                       RebuildIndexDialog dialog = new RebuildIndexDialog(_commonBooksManager);
                                       dialog.ShowDialog();
                                    }                                    
                                    else
                                    {
                                        bool needReindex = false;
                                        if (_commonBooksManager.BBookSearch(query, ref needReindex))
                                        {
                                            // Header hit placed first; its text is the same
                                            // $reindex$ query handled above.
                                            if (needReindex)
                                                result.Add(PluginBase.SearchHit.CreateHeaderHit("$reindex$", 0));

                                            BookSearchResult searchResult = new BookSearchResult();
                                            // -1 starts the native cursor; each call advances
                                            // position, which then feeds the hit's position
                                            // arguments.
                                            int position = -1;
                                            while (_commonBooksManager.BGetNextBookSearchResult(ref position, ref searchResult))
                                            {
                                                string name = new string(searchResult.UrlPtr);
                                                string desc = new string(searchResult.TitlePtr);
                                                // Movie is the default, kept when none of the
                                                // resource words is found.
                                                InternaTypes.ContentType type = InternaTypes.ContentType.Movie;
                                                // The replace runs before the checks, so a name
                                                // containing mov is matched by the Movie word;
                                                // checks run in the order Chapter, Table, Image,
                                                // Movie and the first match wins.
                                                name = name.Replace("mov", CommonModule.Properties.Resources.Movie);
                                                if (name.Contains(CommonModule.Properties.Resources.Chapter))
                                                    type = InternaTypes.ContentType.Chapter;
                                                else if (name.Contains(CommonModule.Properties.Resources.Table))
                                                    type = InternaTypes.ContentType.Table;
                                                else if (name.Contains(CommonModule.Properties.Resources.Image))
                                                    type = InternaTypes.ContentType.Picture;
                                                else if (name.Contains(CommonModule.Properties.Resources.Movie))
                                                    type = InternaTypes.ContentType.Movie;
                                                     string label = EnumDescription.GetDescription(type) + " "; 
                                                     
                                                     if (type == InternaTypes.ContentType.Chapter) {
                                                        // Appends what follows the first dot: for name
                                                        // "ch.12", IndexOf gives 2, so Substring(3, 5 - 2 -
                                                        // 1 = 2) yields "12"; with no dot IndexOf is -1 and
                                                        // the whole name is appended.
                                                        label += name.Substring (name.IndexOf (".") + 1, name.Length - name.IndexOf (".") - 1);
                                                     } 

                                                     // Drops the title text before the first space but
                                                     // keeps the space: "4.1 Anemia" has firstSpace 3 and
                                                     // gives " Anemia"; titles without a space, or names
                                                     // of four characters or fewer, keep the whole title.
                                                     int firstSpace = desc.IndexOf(" "); 
                                                     string description;
                                                     if (firstSpace > -1 && name.Length > 4)
                                                     { 
                                                         description = desc.Substring(firstSpace, desc.Length - firstSpace);
                                                     }
                                                     else
                                                     {
                                                         description = desc; 
                                                     }
                                                     // A 200-character description becomes its first 128
                                                     // characters plus ".."; one of exactly 128
                                                     // characters is kept whole.
                                                     label += (description.Length > MAX_DESC_LEN) ? description.Substring(0, MAX_DESC_LEN) + ".." : description;
                                                    
                                                // Builds the link: name "a/b" becomes the MpInterna
                                                // resource text followed by "//a/?b", then "&" and
                                                // the query.
                                                name = CommonModule.Properties.Resources.MpInterna + "//" + name.Replace("/", "/?");
                                                name += "&" + query;
                                                PluginBase.SearchHit hit = new PluginBase.SearchHit(label, name, "", position - 1, position, -1);
                                                result.Add(hit);
                                            }
                                            // Frees the native result set once the walk has ended.
                                            _commonBooksManager.BDeleteBookSearchResults();
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Any exception from the dialog or the native calls becomes one
                                // error hit carrying its message, appended after any hits already
                                // collected.
                                result.Add(PluginBase.SearchHit.CreateErrorHit(e.Message));
                            }
                        }
                    }
                    else
                    {
                        // The list is still empty here, so this error hit is the only entry
                        // returned.
                        result.Clear();
                        result.Add(PluginBase.SearchHit.CreateErrorHit("Nie można odnaleźć bazy Interny."));
                    }

                    _staticResults.Clear();
                }
                return result;
            }
        }

        /// <summary>
        /// Runs the action on a new MTA thread and waits on the calling thread, calling DoEvents
        /// every 10 ms so window messages are still handled; because DoEvents dispatches queued
        /// messages, other UI handlers can run during the wait. It returns only when the thread
        /// reaches Stopped, so callers see the action's effect right after.
        /// </summary>
        void startThread(Action action)
        {
            Thread thread = new Thread(action.Invoke);
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
            while (thread.ThreadState != ThreadState.Stopped)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        void startServer()
        {
            // Uses the shared synchronized start in CommonBooksManager and records whether it
            // succeeded.
            _serverIsStarted = CommonBooksManager.SynchronizedInitServer();
        }

        void endServer()
        {
            // True from BEndServer means stopped, so the flag becomes false; a failed stop leaves
            // it true.
            _serverIsStarted = !_commonBooksManager.BEndServer();
        }

        /// <summary>
        /// Gives static access to the module name without needing an instance.
        /// </summary>
        public static string GetName()
        {
            return _name;
        }

        public override XElement GetTemplateSchema()
        {
            return null;
        }
    }
}
