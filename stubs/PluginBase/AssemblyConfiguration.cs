// Stand-in of the host's plug-in API: only the members that the module and the example use.
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;

namespace PluginBase
{
    public abstract class AssemblyConfiguration
    {
        protected string _assemblyName;
        protected bool _isBookModule;
        protected Image _largeIcon;
        protected Image _smallIcon;
        protected Image _extraLargeIcon;
        protected string _description;
        protected int _orderNr;
        protected int _moduleId;
        protected bool _showInMainMenu;

        public string AssemblyName { get { return _assemblyName; } }
        public string Description { get { return _description; } }
        public Image LargeIcon { get { return _largeIcon; } }
        public Image SmallIcon { get { return _smallIcon; } }

        public abstract void HandleRequest(RequestType request);
        public abstract BookMainPanel GetMainModule();
        public abstract string GetLicenceString();
        public abstract List<SearchHit> GetSearchHits(string query);
        public abstract XElement GetTemplateSchema();
    }

    public class RequestType
    {
    }

    public class BookMainPanel
    {
    }
}
