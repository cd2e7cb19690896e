/*
 * Builds a filter list: by default one disabled FilterType for each category from DOCUMENT to
 * CUSTOM, or an empty list when bCreateEmpty is true.
 */
using System.Collections.ObjectModel;

namespace BackupPlan.Plan
{
    public class FilterCollection: ObservableCollection<FilterType>
    {
        public FilterCollection(bool bCreateEmpty = false)
        {
            if (!bCreateEmpty)
            {
                for (int itype = 0; itype <(int)FilterType.Category.LastCategory; itype++)
                {
                    this.Add(new FilterType(((FilterType.Category)itype), false));
                }
            }
        }
    }
}
