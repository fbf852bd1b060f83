// Stand-in of the host's plug-in API: a search hit as the module builds it and the example prints it.
namespace PluginBase
{
    public class SearchHit
    {
        public string Title { get; private set; }
        public string Address { get; private set; }
        public string Error { get; private set; }

        public SearchHit(string title, string address, string text, int start, int end, int score)
        {
            Title = title;
            Address = address;
        }

        public static SearchHit CreateHeaderHit(string key, int level)
        {
            return new SearchHit(key, key, "", 0, 0, level);
        }

        public static SearchHit CreateErrorHit(string message)
        {
            return new SearchHit(null, null, "", 0, 0, -1) { Error = message };
        }
    }
}
