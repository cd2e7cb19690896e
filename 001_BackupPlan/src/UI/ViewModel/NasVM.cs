/*
 * Wraps a discovered NAS entry for binding. Each property reads and writes the wrapped NasInfo
 * directly and raises a change notification, and NasCollection holds these wrappers in an
 * observable list.
 */
using System;
using System.Collections.ObjectModel;
using ASTUIExtendAPI.MVVM;
using NasScanManager;

namespace BackupPlan.UI.ViewModel
{
    public class NasCollection : ObservableCollection<NasVM>
    {
        public NasCollection():base()
        {
        }
    }

    public class NasVM : ViewModelBase
    {
        private NasInfo _nasInfo;
        /// <summary>
        /// The NasInfo passed in backs every property and is returned as it is by GetNasInfo.
        /// </summary>
        public NasVM(NasInfo info)
        {
            this._nasInfo = info;
        }

        public NasInfo GetNasInfo()
        {
            return this._nasInfo;
        }

        public String ServerName
        {
            get
            {
                return this._nasInfo.ServerName;
            }
            set
            {
                this._nasInfo.ServerName = value;
                this.OnPropertyChanged("ServerName");
            }
        }

        public String Address
        {
            get
            {
                return this._nasInfo.Address;
            }
            set
            {
                this._nasInfo.Address = value;
                this.OnPropertyChanged("Address");
            }
        }


        /// <summary>
        /// MAC is the binding name for NasInfo.HostID, and its notification uses the name MAC.
        /// </summary>
        public String MAC
        {
            get
            {
                return this._nasInfo.HostID;
            }
            set
            {
                this._nasInfo.HostID = value;
                this.OnPropertyChanged("MAC");
            }
        }
    }
}
