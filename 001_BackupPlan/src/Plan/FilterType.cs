/*
 * Models one file-type category for backup filtering: its Category, an on/off flag and a list of
 * extension entries, each with its own on/off flag. The constructor fills the extension list from
 * GetDefaultExts, so a new FilterType starts with its category's built-in extensions, all
 * disabled. Each property setter except FilterExtlist's raises a change notification through
 * ViewModelBase. Clone returns a copy whose extension entries are new objects, ToString gives the
 * localized category label, and WildcardMatch is a standalone helper that tests text against a
 * pattern using * and ?.
 */
using System;
using System.Collections.ObjectModel;
using ASTUIExtendAPI.MVVM;
using System.Text.RegularExpressions;
using Utility;

namespace BackupPlan.Plan
{
    public class FilterType : ViewModelBase
    {
        #region type defines
        /// <summary>
        /// Values 0 to 6 are the real categories. LastCategory only marks the end:
        /// FilterCollection's constructor loops up to it, so a new category must be placed before
        /// it to get an entry.
        /// </summary>
        public enum Category
        {
            DOCUMENT = 0,
            VIDEO = 1,
            MUSIC = 2,
            PHOTO = 3,
            APPLICATION = 4,
            TEMPERARY_FILE = 5,
            CUSTOM = 6,
            LastCategory = 7
        }

        /// <summary>
        /// Observable, so bindings see extensions being added to or removed from a category.
        /// </summary>
        public class FilterExtCollection : ObservableCollection<FilterExt>
        {
            public FilterExtCollection()
            {

            }
        }

        /// <summary>
        /// One extension entry within a category. ToString returns the bare name, so a list bound
        /// to these objects without a template shows the extension text.
        /// </summary>
        public class FilterExt : ViewModelBase
        {
            #region private parameters
            string _extFileName;
            bool _enable;
            #endregion

            #region Public parameters
            public string ExtFileName
            {
                get { return _extFileName; }
                set
                {
                    _extFileName = value;
                    OnPropertyChanged("ExtFileName");
                }
            }

            public bool Enable
            {
                get { return _enable; }
                set
                {
                    _enable = value;
                    OnPropertyChanged("Enable");
                }
            }
            #endregion

            #region constructor

            public FilterExt(string extName, bool enable = false)
            {
                _extFileName = extName;
                _enable = enable;
            }
            #endregion
            #region function
            public override string ToString()
            {
                return ExtFileName;
            }
            #endregion

        }
        #endregion

        #region private parameters
        private Category _typeName;
        private bool _enable;
        #endregion

        #region Public parameters
        /// <summary>
        /// Plain auto-property: replacing the whole list raises no change notification, unlike the
        /// other properties.
        /// </summary>
        public FilterExtCollection FilterExtlist { get; set; }
        public Category TypeName
        {
            get { return _typeName; }
            set
            {
                _typeName = value;
                OnPropertyChanged("TypeName");
            }
        }

        public bool Enable
        {
            get { return _enable; }
            set
            {
                _enable = value;
                OnPropertyChanged("Enable");
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// The extension list comes from GetDefaultExts for the given category. Every entry starts
        /// disabled, whatever is passed as the category's own enable argument.
        /// </summary>
        public FilterType(Category type, bool enable = false)
        {
            FilterExtlist = new FilterExtCollection();
            _typeName = type;
            _enable = enable;
            FilterExtlist = GetDefaultExts(_typeName);
        }
        #endregion
        #region Function

        /// <summary>
        /// MemberwiseClone copies the category and enable flag. The extension list is then rebuilt
        /// with fresh FilterExt objects, so toggling an extension on the copy leaves the original
        /// untouched.
        /// </summary>
        public FilterType Clone()
        {
            FilterType info = MemberwiseClone() as FilterType;
            info.FilterExtlist = new FilterExtCollection();
            foreach (FilterExt item in FilterExtlist)
            {
                FilterType.FilterExt extType = new FilterType.FilterExt(item.ExtFileName, item.Enable);
                info.FilterExtlist.Add(extType);
            }
            return info;
        }

        public static FilterExtCollection GetDefaultExts(FilterType.Category typeName)
        {
            // Starting from a single empty name means that a category with no case below, such as
            // CUSTOM or LastCategory, yields an empty collection, because empty names are skipped
            // in the loop.
            string[] defaultNames = { "" };
            FilterType.FilterExtCollection FilterExtlist = new FilterType.FilterExtCollection();
            FilterType.FilterExt exttype;
            switch(typeName)
            {
                case FilterType.Category.DOCUMENT:
                    // Each built-in list begins with an "All" entry, which is added in the same
                    // way as any other extension.
                    defaultNames  = new string[] { "All", "doc", "docx", "xls", "xlsx", "ppt", "pptx", "xlr", "txt", "pdf", "csv", "mpp", "vsd", "pps" };
                    break;
                case FilterType.Category.VIDEO:
                    defaultNames = new string[] { "All","avi", "flv", "mov", "mpg", "mpeg", "mkv", "rmvb", "swf", "wmv" };
                    break;
                case FilterType.Category.MUSIC:
                    defaultNames = new string[] { "All","amr", "awb", "acc", "mp3", "m4a", "m4p", "dss", "dvf", "wav", "wmv", "wma" };
                    break;
                case FilterType.Category.PHOTO:
                    defaultNames = new string[] { "All", "bmp", "tif", "jpg", "gif", "png", "eps", "ai", "svg", "obj" };
                    break;
                case FilterType.Category.APPLICATION:
                    defaultNames = new string[] { "All", "app", "clg", "com", "exe", "gadgt", "jar", "pif", "vb", "wsf" };
                    break;
                case FilterType.Category.TEMPERARY_FILE:
                    defaultNames = new string[] { "All", "aso", "box", "cache", "download", "dat", "exd", "temp", "~$~" };
                    break;
            }
            foreach (string t in defaultNames)
            {
                // Skips the empty name used as the starting value; every name in the tables is
                // non-empty, so only the no-case path is affected.
                if (t != "")
                {
                    exttype = new FilterType.FilterExt(t, false);
                    FilterExtlist.Add(exttype);
                }
            }
            return FilterExtlist;
        }


        /// <summary>
        /// Escape turns * and ? into \* and \?, which are then replaced by .* and . and anchored at
        /// both ends. For example, "*.doc" becomes "^.*\.doc$", which matches "report.doc" but not
        /// "report.docx". Matching ignores case unless caseSensitive is true, and a new Regex is
        /// built on every call.
        /// </summary>
        public static bool WildcardMatch(string pattern, string text, bool caseSensitive = false)
        {
            pattern = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return new Regex(pattern, caseSensitive ? 0 : RegexOptions.IgnoreCase).IsMatch(text);
        }

        #endregion

        /// <summary>
        /// Maps the category to a localized label through LanguageControl. LastCategory has no
        /// case, so it returns an empty string.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            switch (this.TypeName)
            {
                case Category.DOCUMENT:
                    result = LanguageControl.Get_String("str_mfa_list_doc");
                    break;

                case Category.VIDEO:
                    result = LanguageControl.Get_String("str_mfa_list_vdo");
                    break;

                case Category.MUSIC:
                    result = LanguageControl.Get_String("str_mfa_list_music");
                    break;

                case Category.PHOTO:
                    result = LanguageControl.Get_String("str_mfa_list_photo");
                    break;

                case Category.APPLICATION:
                    result = LanguageControl.Get_String("str_mfa_list_app");
                    break;

                case Category.TEMPERARY_FILE:
                    result = LanguageControl.Get_String("str_mfa_list_temp");
                    break;
                case Category.CUSTOM:
                    result = LanguageControl.Get_String("str_custom_filter");
                    break;
            }
            return result;
        }
    }
}
