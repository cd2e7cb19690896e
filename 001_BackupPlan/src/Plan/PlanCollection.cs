/*
 * Holds the list of backup plans and exposes four create-plan commands. Each command is built on
 * first access. When executed, it passes its key string and this collection to CommandAction,
 * which decides what to create. All four commands can run only while the collection holds fewer
 * than 16 plans. MinNum gives the number for a newly added plan: the first gap in the sorted plan
 * numbers, counting up from 1.
 */
using ASTUIExtendAPI.MVVM;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BackupPlan.Plan
{
    public class PlanCollection: ObservableCollection<PlanVM>
    {
        /// <summary>
        /// Keys passed to CommandAction to tell the four create commands apart; a handler compares
        /// the key it receives against these constants.
        /// </summary>
        public const string CmdKey_CreatePlan_NAS = "CmdKey_CreatePlan_NAS";
        public const string CmdKey_CreatePlan_FTP = "CmdKey_CreatePlan_FTP";
        public const string CmdKey_CreatePlan_Local = "CmdKey_CreatePlan_Local";
        public const string CmdKey_CreatePlan_Other = "CmdKey_CreatePlan_Other";
        
        private CommandBase _cmdCreatePlanNAS;
        private CommandBase _cmdCreatePlanFTP;
        private CommandBase _cmdCreatePlanLocal;
        private CommandBase _cmdCreatePlanOther;
        private bool _isUnfull;

        /// <summary>
        /// Set by the owner to handle the create commands. While it is null, executing a command
        /// does nothing, and its bool result is not used.
        /// </summary>
        public Func<string, PlanCollection, bool> CommandAction { get; set; }

        #region Command
        public CommandBase CmdCreatePlanNAS
        {
            get
            {
                // The ?? assignment creates the command once and caches it, so every later read of
                // this property returns the same instance.
                return this._cmdCreatePlanNAS ?? (this._cmdCreatePlanNAS = new CommandBase(

                    delegate (object param)
                    {
                        this._Command_Execute(PlanCollection.CmdKey_CreatePlan_NAS);
                    },
                    this._CheckFull));
            }
        }

        public CommandBase CmdCreatePlanFTP
        {
            get
            {
                return this._cmdCreatePlanFTP ?? (this._cmdCreatePlanFTP = new CommandBase(

                    delegate (object param)
                    {
                        this._Command_Execute(PlanCollection.CmdKey_CreatePlan_FTP);
                    },
                    this._CheckFull));
            }
        }

        public CommandBase CmdCreatePlanLocal
        {
            get
            {
                return this._cmdCreatePlanLocal ?? (this._cmdCreatePlanLocal = new CommandBase(

                    delegate (object param)
                    {
                        this._Command_Execute(PlanCollection.CmdKey_CreatePlan_Local);
                    },
                    this._CheckFull));
            }
        }

        public CommandBase CmdCreatePlanOther
        {
            get
            {
                return this._cmdCreatePlanOther ?? (this._cmdCreatePlanOther = new CommandBase(

                    delegate (object param)
                    {
                        this._Command_Execute(PlanCollection.CmdKey_CreatePlan_Other);
                    },
                    this._CheckFull));
            }
        }

        public bool IsUnfull
        {
            // Computed from Count on each read, using the same limit of 16 as _CheckFull.
            get { return (this.Count < 16); }
            private set
            {
                this._isUnfull = value;
                this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IsUnfull"));
            }
        }
        #endregion

        #region Command Funcs
        /// <summary>
        /// Can-execute check shared by all four create commands: true for 0 to 15 plans, false from
        /// 16 on.
        /// </summary>
        private bool _CheckFull(object parameter)
        {
            return (this.Count < 16);
        }

        private void _Command_Execute(string cmdKey)
        {
            if (this.CommandAction != null)
            {
                this.CommandAction(cmdKey, this);
            }
        }
        #endregion
        //存放Plan 編號
        public int MinNum
        {
            // Example: plans numbered 4, 1, 2 sort to 1, 2, 4. The walk matches 1 and 2, reaches 4
            // while MinNum is 3, stops, and returns 3. With no plans it returns 1, and with 1, 2,
            // 3 it returns 4.
            get
            {
                int MinNum = 1;
                //先拿出所有計畫
                var l = this.ToList() as System.Collections.Generic.List<PlanVM>;
                //把計畫根據排程編號由小至大排序
                var ol = l.OrderBy(x => x.PlanNum);
                //用List存放起來
                l = new System.Collections.Generic.List<PlanVM>(ol);
                //逐一判斷計畫編號，如果有缺少就跳去當該編號
                for (int i = 0; i < l.Count;i++ )
                {
                    if (l[i].PlanNum != MinNum)
                        break;
                    else
                        ++MinNum;
                }
                //是為要新加入的計畫編號
                return MinNum;
            }
            private set
            {
            }
        }
    }
}
