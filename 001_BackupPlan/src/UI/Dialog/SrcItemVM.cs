/*
 * Wraps one source path for list display. The constructor stores the full path and derives the
 * file name from it, and both setters are private, so an item never changes after it is built.
 */
using ASTUIExtendAPI.MVVM;

namespace BackupPlan.UI.Dialog
{
    public class SrcItemVM : ViewModelBase
    {
        public SrcItemVM(string srcPath)
        {
            FilePath = srcPath;
            // Reads the field that the FilePath setter has just set, so the two lines must stay in
            // this order. For example, "C:\Data\report.txt" gives "report.txt".
            FileName = System.IO.Path.GetFileName(_filePath);
        }

        private string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            private set
            {
                _filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        private string _fileName;
        public string FileName
        {
            get { return _fileName; }
            private set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }
    }
}
