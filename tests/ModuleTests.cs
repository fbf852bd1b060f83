/*
 * Tests the module against the native server. Book writes a temporary book folder, points
 * INTERNA_DATA at it, starts the server and indexes the book. A new ModuleConfiguration is then
 * searched, and Titles flattens its hits for comparison. xUnit makes a new instance for each test
 * and calls Dispose afterwards, which deletes that test's folders. The assembly attribute runs the
 * tests one at a time because the environment variable and the server belong to the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonModule;
using PluginBase;
using Xunit;

// The native server and INTERNA_DATA are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InternaModule.Tests
{
    public class ModuleTests : IDisposable
    {
        private readonly List<string> _books = new List<string>();

        public void Dispose()
        {
            _books.ForEach(book => Directory.Delete(book, true));
        }

        /// <summary>
        /// Writes a book folder of "address", "title\ntext" pairs, indexes it through the module's
        /// books manager and points INTERNA_DATA at it.
        /// </summary>
        private string Book(params string[] documents)
        {
            string book = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(book);
            _books.Add(book);
            // Documents alternate between file name and content, so an even count is expected.
            for (int i = 0; i < documents.Length; i += 2)
                File.WriteAllText(Path.Combine(book, documents[i]), documents[i + 1]);
            Environment.SetEnvironmentVariable("INTERNA_DATA", book);
            Assert.True(CommonBooksManager.SynchronizedInitServer());
            // The rebuild runs synchronously on the test thread, so the book is searchable as soon
            // as Book returns.
            new InternaBooksManager().BRebuildIndex();
            return book;
        }

        private static string Titles(List<SearchHit> hits)
        {
            // An error hit prints only its message; any other hit prints its title, one space and
            // its address. Hits are joined with "|", so no hits give "".
            return string.Join("|", hits.Select(hit => hit.Error ?? hit.Title + " " + hit.Address));
        }

        [Fact]
        public void NewModuleShowsItsNameDescriptionIconsAndLicence()
        {
            ModuleConfiguration module = new ModuleConfiguration();

            Assert.Equal("Choroby wewnętrzne", module.AssemblyName);
            Assert.Contains("podręcznik multimedialny", module.Description);
            Assert.Equal(48, module.LargeIcon.Width);
            Assert.Equal(16, module.SmallIcon.Width);
            Assert.False(string.IsNullOrEmpty(module.GetLicenceString()));
        }

        [Fact]
        public void SearchGivesTypedLabelledHitsBestFirst()
        {
            // The title is 141 characters: "Ryc. ", 130 x and " serce". The expected hit drops
            // "Ryc." and keeps 128 characters from index 4 (a space and 127 x), then adds "..".
            // The label "Rycina " before it gives the double space.
            string longTitle = "Ryc. " + new string('x', 130) + " serce";
            Book("Rozdzial.12", "12 Choroby serca\nserce serce serce serce",
                "Tabela.3", "Tabela 3. Serce w liczbach\nserce, serce",
                "Ryc.4", longTitle + "\nserce",
                "mov.2", "Film 2. Osłuchiwanie\nSERCE",
                "Rozdzial.13", "13 Płuca\noddech");
            ModuleConfiguration module = new ModuleConfiguration();

            // The expected order puts the chapter with most occurrences first. "SERCE" also
            // matches, and mov.2 is addressed as Film.2. Each address ends with "&" and the query.
            Assert.Equal("Rozdział 12 Choroby serca mpinterna://Rozdzial.12&serce"
                + "|Tabela  3. Serce w liczbach mpinterna://Tabela.3&serce"
                + "|Rycina " + longTitle.Substring(4, 128) + ".. mpinterna://Ryc.4&serce"
                + "|Film  2. Osłuchiwanie mpinterna://Film.2&serce",
                Titles(module.GetSearchHits("serce")));
            // An empty query and a word found nowhere both give an empty list, not an error hit.
            Assert.Empty(module.GetSearchHits(""));
            Assert.Empty(module.GetSearchHits("nerki"));
        }

        [Fact]
        public void SearchGivesOnlyAnErrorWhereTheBookIsMissing()
        {
            // The folder is never created.
            Environment.SetEnvironmentVariable("INTERNA_DATA", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

            Assert.Equal("Nie można odnaleźć bazy Interny.", Titles(new ModuleConfiguration().GetSearchHits("serce")));
        }

        [Fact]
        public void StaleIndexPutsReindexFirstAndReindexRebuildsIt()
        {
            string book = Book("Rozdzial.1", "1 Serce\nserce");
            // After backdating, the new table is the only file written after the rebuild. The
            // module then answers any query with a single hit whose title and address are
            // "$reindex$".
            foreach (string file in Directory.GetFiles(book))
                File.SetLastWriteTime(file, DateTime.Now.AddMinutes(-1));
            File.WriteAllText(Path.Combine(book, "Tabela.1"), "Tabela 1. Nerki\nnerki");
            ModuleConfiguration module = new ModuleConfiguration();

            Assert.Equal("$reindex$ $reindex$", Titles(module.GetSearchHits("nerki")));
            // The command gives no hits itself, but afterwards the table is found.
            Assert.Empty(module.GetSearchHits("$reindex$"));
            Assert.Equal("Tabela  1. Nerki mpinterna://Tabela.1&nerki", Titles(module.GetSearchHits("nerki")));
        }

        /// <summary>
        /// A rebuild that runs until it is broken off, or gives up after five seconds.
        /// </summary>
        private class EndlessRebuildBooksManager : InternaBooksManager
        {
            /// <summary>
            /// Set only by BBreakIndexing; the final assert reads it with WaitOne(0), without
            /// waiting.
            /// </summary>
            public readonly ManualResetEvent Broken = new ManualResetEvent(false);

            public override void BRebuildIndex()
            {
                // If the break never comes, this returns after five seconds, so the dialog still
                // closes and the test ends.
                Broken.WaitOne(5000);
            }

            public override void BBreakIndexing()
            {
                Broken.Set();
            }
        }

        [Fact]
        public void RebuildDialogCancelButtonBreaksTheRebuildOff()
        {
            EndlessRebuildBooksManager manager = new EndlessRebuildBooksManager();
            using (RebuildIndexDialog dialog = new RebuildIndexDialog(manager))
            {
                // OnShown calls base.OnShown, which raises Shown, before it starts the worker. So
                // the break is already set when BRebuildIndex runs, and it returns at once.
                dialog.Shown += (sender, e) => dialog.Controls.OfType<Button>().Single().PerformClick();
                // Blocks until a timer tick finds the worker ended and closes the form.
                dialog.ShowDialog();
            }

            Assert.True(manager.Broken.WaitOne(0));
        }

        [Fact]
        public void ReinitRestartsTheServerOnTheCurrentBook()
        {
            // The second Book leaves INTERNA_DATA on the second folder, so it is set back to the
            // first before the module is created.
            string first = Book("Rozdzial.1", "1 Serce\nserce");
            string second = Book("Rozdzial.2", "2 Nerki\nnerki");
            Environment.SetEnvironmentVariable("INTERNA_DATA", first);
            ModuleConfiguration module = new ModuleConfiguration();
            Assert.Single(module.GetSearchHits("serce"));
            Environment.SetEnvironmentVariable("INTERNA_DATA", second);

            // After the command gives no hits, searches see only the second book.
            Assert.Empty(module.GetSearchHits("$reinit$"));
            Assert.Empty(module.GetSearchHits("serce"));
            Assert.Single(module.GetSearchHits("nerki"));
        }

        [Fact]
        public void BooksManagerEnumeratesChapterParentsAndNamesItsBook()
        {
            // Contents are empty because only the file names matter here. The expected parents are
            // 12 from 12.1 and 12.2, 3 from 3.1 and 0 for the top-level 3. The table adds none,
            // and each parent comes once, in ascending order.
            Book("Rozdzial.12.1", "", "Rozdzial.3", "", "Rozdzial.12.2", "", "Rozdzial.3.1", "", "Tabela.40.1", "");
            InternaBooksManager manager = new InternaBooksManager();
            List<uint> parents = new List<uint>();
            // The cursor starts at -1, and BGetNextChapterParentID advances it until it returns
            // false.
            int position = -1;
            uint id = 0;
            while (manager.BGetNextChapterParentID(ref position, ref id))
                parents.Add(id);

            Assert.Equal(new uint[] { 0, 3, 12 }, parents);
            Assert.Equal("Choroby wewnętrzne", manager.AssemblyName);
        }
    }
}
