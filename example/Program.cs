using System;
using System.Text;
using InternaModule;
using PluginBase;

namespace Example
{
    /// <summary>
    /// Does the host's part: creates the module, shows it and prints the hits of each argument.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            ModuleConfiguration module = new ModuleConfiguration();
            Console.WriteLine(module.AssemblyName);
            Console.WriteLine(module.Description);
            foreach (string query in args)
            {
                Console.WriteLine("== " + query);
                foreach (SearchHit hit in module.GetSearchHits(query))
                    Console.WriteLine(hit.Error ?? hit.Title + "  " + hit.Address);
            }
        }
    }
}
