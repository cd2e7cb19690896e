// Stand-in for the outside Utility library: LanguageControl, the program's localisation manager.
// Contract with the programs: each language is a ResourceDictionary of sys:String entries compiled
// as a XAML Page at Language/<name>.xaml of the entry assembly
// (pack://application:,,,/Language/en-US.xaml).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Win32;

namespace Utility
{
    /// <summary>
    /// Finds the languages the program holds, loads the chosen one into the application resources
    /// and serves its strings to code on any thread.
    /// </summary>
    /// <remarks>
    /// The static part (Get_String) uses no WPF type, so code that only reads strings also runs
    /// where WPF is missing. Every WPF call sits in <see cref="LanguageResources"/>.
    /// </remarks>
    public class LanguageControl
    {
        #region private parameters
        private const string DefaultLanguage = "en-US";
        private const string RegValueLanguage = "Language";

        /// <summary>
        /// Strings of the loaded language; replaced as a whole on each load, never changed in place.
        /// </summary>
        private static volatile Dictionary<string, string> _strings;

        private readonly bool _rememberChoice;
        private readonly string _registryKeyPath;
        private readonly List<Languagedata> _languages;
        private Languagedata _currentLanguage;
        #endregion

        #region constructor
        /// <summary>
        /// Lists the languages of the program and picks the current one.
        /// </summary>
        /// <param name="rememberChoice">True to read the chosen language from the registry key and
        /// to store each newly loaded one there.</param>
        /// <param name="registryKeyPath">Key under HKEY_CURRENT_USER holding the language name.</param>
        public LanguageControl(bool rememberChoice, string registryKeyPath)
        {
            _rememberChoice = rememberChoice;
            _registryKeyPath = registryKeyPath;
            _languages = Find_Languages();

            string chosen = _rememberChoice ? Read_Chosen_Language() : null;
            _currentLanguage = Find_Language(chosen)
                ?? Find_Language(DefaultLanguage)
                ?? (_languages.Count > 0 ? _languages[0] : null);
            if (_currentLanguage == null)
            {
                _currentLanguage = Create_Language(string.IsNullOrEmpty(chosen) ? DefaultLanguage : chosen);
                _languages.Add(_currentLanguage);
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Languages the program holds, in the order used by Get_Lang_Data.
        /// </summary>
        public List<Languagedata> languages
        {
            get { return _languages; }
        }

        /// <summary>
        /// The active language; the same object as its entry in <see cref="languages"/>.
        /// </summary>
        public Languagedata currentLanguage
        {
            get { return _currentLanguage; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Text of the key in the loaded language, or the key itself when it has none.
        /// Safe from any thread.
        /// </summary>
        public static string Get_String(string key)
        {
            Dictionary<string, string> strings = _strings;
            string text;
            if (key != null && strings != null && strings.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }

        /// <summary>
        /// Language at the given position of <see cref="languages"/>; the current language when
        /// the position is outside the list (e.g. -1 for no selection).
        /// </summary>
        public Languagedata Get_Lang_Data(int index)
        {
            if (index < 0 || index >= _languages.Count)
            {
                return _currentLanguage;
            }
            return _languages[index];
        }

        /// <summary>
        /// Makes the named language the active one: its dictionary replaces the previous one in
        /// the application resources, Get_String returns its strings, and the name is stored.
        /// A language whose dictionary is missing leaves no strings loaded (keys are shown).
        /// </summary>
        public void LoadLanguage(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = DefaultLanguage;
            }

            Languagedata language = Find_Language(name);
            if (language == null)
            {
                language = Create_Language(name);
                _languages.Add(language);
            }

            _strings = LanguageResources.Load(language.name);
            _currentLanguage = language;

            if (_rememberChoice)
            {
                Write_Chosen_Language(language.name);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Languages compiled into the entry assembly: its "language/*.baml" resources.
        /// </summary>
        private static List<Languagedata> Find_Languages()
        {
            var result = new List<Languagedata>();
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry == null)
            {
                return result;
            }

            string resourceName = entry.GetName().Name + ".g.resources";
            var pattern = new Regex(@"^language/([^/]+)\.baml$", RegexOptions.IgnoreCase);
            var names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (Stream stream = entry.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        return result;
                    }
                    using (var reader = new ResourceReader(stream))
                    {
                        IDictionaryEnumerator item = reader.GetEnumerator();
                        while (item.MoveNext())
                        {
                            Match match = pattern.Match(item.Key as string ?? "");
                            if (match.Success)
                            {
                                names.Add(To_Culture_Name(match.Groups[1].Value));
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is BadImageFormatException || ex is ArgumentException)
            {
                Trace.TraceWarning("LanguageControl: cannot read {0}: {1}", resourceName, ex.Message);
            }

            foreach (string name in names)
            {
                result.Add(Create_Language(name));
            }
            return result;
        }

        /// <summary>
        /// Resource names are stored in lower case; gives back the culture's own spelling.
        /// </summary>
        private static string To_Culture_Name(string name)
        {
            try
            {
                return CultureInfo.GetCultureInfo(name).Name;
            }
            catch (CultureNotFoundException)
            {
                return name;
            }
        }

        private static Languagedata Create_Language(string name)
        {
            string display = name;
            try
            {
                display = CultureInfo.GetCultureInfo(name).NativeName;
            }
            catch (CultureNotFoundException)
            {
            }
            return new Languagedata(name, display);
        }

        private Languagedata Find_Language(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            return _languages.Find(lang => string.Equals(lang.name, name, StringComparison.OrdinalIgnoreCase));
        }

        private string Read_Chosen_Language()
        {
            if (string.IsNullOrEmpty(_registryKeyPath))
            {
                return null;
            }
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_registryKeyPath))
                {
                    return key?.GetValue(RegValueLanguage) as string;
                }
            }
            catch (Exception ex) when (ex is System.Security.SecurityException || ex is IOException || ex is UnauthorizedAccessException)
            {
                Trace.TraceWarning("LanguageControl: cannot read the language setting: {0}", ex.Message);
                return null;
            }
        }

        private void Write_Chosen_Language(string name)
        {
            if (string.IsNullOrEmpty(_registryKeyPath))
            {
                return;
            }
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_registryKeyPath))
                {
                    key.SetValue(RegValueLanguage, name, RegistryValueKind.String);
                }
            }
            catch (Exception ex) when (ex is System.Security.SecurityException || ex is IOException || ex is UnauthorizedAccessException)
            {
                Trace.TraceWarning("LanguageControl: cannot store the language setting: {0}", ex.Message);
            }
        }
        #endregion
    }

    /// <summary>
    /// The WPF side of <see cref="LanguageControl"/>: loads a language dictionary and swaps it
    /// into the application resources. Kept apart so the static strings never need WPF.
    /// </summary>
    internal static class LanguageResources
    {
        /// <summary>
        /// Dictionary currently merged into Application.Current.Resources by this class.
        /// </summary>
        private static ResourceDictionary _loaded;

        /// <summary>
        /// Loads Language/&lt;name&gt;.xaml of the program, puts it in place of the previous one
        /// and returns its strings (empty when the program has no such dictionary).
        /// </summary>
        internal static Dictionary<string, string> Load(string name)
        {
            Application app = Application.Current;
            if (app != null && !app.Dispatcher.CheckAccess())
            {
                return app.Dispatcher.Invoke(() => Load_On_Ui_Thread(app, name));
            }
            return Load_On_Ui_Thread(app, name);
        }

        private static Dictionary<string, string> Load_On_Ui_Thread(Application app, string name)
        {
            ResourceDictionary dictionary = null;
            try
            {
                dictionary = (ResourceDictionary)Application.LoadComponent(
                    new Uri("/Language/" + name + ".xaml", UriKind.Relative));
            }
            catch (IOException ex)
            {
                Trace.TraceWarning("LanguageControl: no dictionary for {0}: {1}", name, ex.Message);
            }

            if (app != null)
            {
                var merged = app.Resources.MergedDictionaries;
                if (_loaded != null)
                {
                    merged.Remove(_loaded);
                }
                if (dictionary != null)
                {
                    merged.Add(dictionary);
                }
            }
            _loaded = dictionary;

            var strings = new Dictionary<string, string>(StringComparer.Ordinal);
            if (dictionary != null)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    string key = entry.Key as string;
                    string text = entry.Value as string;
                    if (key != null && text != null)
                    {
                        strings[key] = text;
                    }
                }
            }
            return strings;
        }
    }
}
