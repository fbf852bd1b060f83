using System.ComponentModel;

namespace InternaModule
{
    public static class InternaTypes
    {
        /// <summary>
        /// The kinds of the book's documents; the description labels their search hits.
        /// </summary>
        public enum ContentType
        {
            [Description("Rozdział")]
            Chapter,
            [Description("Tabela")]
            Table,
            [Description("Rycina")]
            Picture,
            [Description("Film")]
            Movie
        }
    }
}
