namespace CommonModule
{
    public static class Constants
    {
        /// <summary>
        /// The licence text that the module hands the host.
        /// </summary>
        public const string license = "Podręcznik multimedialny „Choroby wewnętrzne” – licencja użytkownika.";
    }
}
