// Stand-in for the outside Utility library: Languagedata, one language the program can show.
namespace Utility
{
    /// <summary>
    /// One language offered by <see cref="LanguageControl"/>; shown in lists through ToString.
    /// </summary>
    public class Languagedata
    {
        private readonly string _displayName;

        internal Languagedata(string name, string displayName)
        {
            this.name = name;
            _displayName = string.IsNullOrEmpty(displayName) ? name : displayName;
        }

        /// <summary>
        /// Culture name of the language (e.g. "en-US"), as accepted by LoadLanguage.
        /// </summary>
        public string name { get; }

        /// <summary>
        /// Name of the language in that language, for display.
        /// </summary>
        public override string ToString()
        {
            return _displayName;
        }
    }
}
