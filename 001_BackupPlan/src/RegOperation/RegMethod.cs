/*
 * Loads, saves and deletes backup plans and the shared settings in the current user's registry,
 * and reports a version string. LoadPlanList calls LoadPlan for plan numbers 1 to 16. LoadPlan
 * maps each plan key, its source lists, schedule and two filter sets onto a PlanVM. SavePlan
 * writes the same layout back, so any change to the value layout must be made in both methods. Key
 * and value names all come from RegString. The password is encrypted on save and decrypted on load
 * with the same key.
 */
using System;
using System.Linq;
using BackupPlan.Common;
using BackupPlan.Plan;
using Microsoft.Win32;
using System.Reflection;
using ASTComAPI;

namespace BackupPlan.RegOperation
{
    public class RegMethod
    {
        #region public function
        /// <summary>
        /// Returns null only when the root plan key cannot be created. Otherwise it returns a
        /// collection that may be empty, holding the plans found in slot order.
        /// </summary>
        public static PlanCollection LoadPlanList()
        {
            PlanCollection plans = new PlanCollection();
            // CreateSubKey opens the root plan key, creating it if it is absent, so a first run
            // gets an empty collection rather than null.
            RegistryKey rgRoot = Registry.CurrentUser.CreateSubKey(RegString.REG_KEY_PLAN);
            if (rgRoot == null)
                return null;

            string[] arrPlanName = rgRoot.GetSubKeyNames();

            // Plans are looked up by number rather than by enumerating subkeys, so only slots 1 to
            // 16 are read. A plan saved under any other PlanNum is never loaded.
            for(int i = 0; i < 16; i++)
            {
                PlanVM plan = LoadPlan(i + 1);
                if (plan != null)
                    plans.Add(plan);
            }

            rgRoot.Close();
            return plans;
        }

        /// <summary>
        /// Returns null when the numbered plan key does not exist. Otherwise every field falls back
        /// to the default given in its GetValue call.
        /// </summary>
        private static PlanVM LoadPlan(int nPlan)
        {
            PlanVM plan = new PlanVM();
            // OpenSubKey does not create the key, so a missing slot yields null and LoadPlan stops
            // here.
            var rgKeyPlan = Registry.CurrentUser.OpenSubKey(String.Format(RegString.REG_KEY_PLANx, nPlan));
            if (rgKeyPlan == null)
                return null;

            // The casts expect each value to have the kind SavePlan writes (string or DWord). A
            // value of another kind throws InvalidCastException instead of using the default.
            plan.DesFolder = (string)rgKeyPlan.GetValue(RegString.REG_VALUE_DEST, "");
            plan.Mode = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_MODE, (int)0);
            plan.PlanNum = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_NUM, (int)0);
            plan.PlanName = (string)rgKeyPlan.GetValue(RegString.REG_VALUE_PLANNAME, "");

            plan.IP = (string)rgKeyPlan.GetValue(RegString.REG_VALUE_IP, "");
            plan.MAC = (string)rgKeyPlan.GetValue(RegString.REG_VALUE_MAC, "");
            plan.LastBackupTime = (string)rgKeyPlan.GetValue(RegString.REG_VALUE_LAST_BACKUP_TIME, "");
            plan.NasName = (string)rgKeyPlan.GetValue(RegString.REG_VALUE_NAS_NAME, "");
            // Booleans are stored as DWord 0 or 1, and Convert.ToBoolean turns any non-zero number
            // into true.
            plan.OverWrite = Convert.ToBoolean(rgKeyPlan.GetValue(RegString.REG_VALUE_OVERWRITE, false));
            plan.IsSyncDel = Convert.ToBoolean(rgKeyPlan.GetValue(RegString.REG_VALUE_IS_SYNC_DEL, false));
            plan.Target = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_TARGET, (int)0);
            plan.Port = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_PORT, (int)0);
            plan.FTPType = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_FTP_TYPE, (int)0);
            plan.FTPMode = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_FTP_MODE, (int)0);
            plan.UserName = (string)rgKeyPlan.GetValue(RegString.REG_VALUE_USERNAME, "");
            // Unlike the other values, this GetValue has no default, so a missing value is passed
            // to Decrypt_String_CS as null.
            plan.PassWord = CCryptoAPI.Decrypt_String_CS((string)rgKeyPlan.GetValue(RegString.REG_VALUE_PASSWORD), RegString.REG_ENCRYPT_KEY);
            plan.ShareFolder = (string)rgKeyPlan.GetValue(RegString.REG_VALUE_SHARE, "");
            plan.Retry_Enable = Convert.ToBoolean(rgKeyPlan.GetValue(RegString.REG_VALUE_RETRY_ENABLE, false));
            // The retry settings default to 3 tries and to 60 for each time value when the plan
            // has never stored them.
            plan.Retry_Time = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_RETRY_TIME, (int)3);
            plan.Retry_TimeInterval = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_RETRY_TIME_INTERVAL, (int)60);
            plan.Retry_TimeOut = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_RETRY_TIME_OUT, (int)60);
            plan.Retry_TimeSlice = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_RETRY_TIME_SLICE, (int)60);
            plan.Retry_Type = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_RETRY_TYPE, (int)0);
            plan.IsEnableFilter = Convert.ToBoolean(rgKeyPlan.GetValue(RegString.REG_VALUE_FILTER_ENABLE, false));
            plan.ShutdownMode = (int)rgKeyPlan.GetValue(RegString.REG_VALUE_SHUTDOWNMODE, (int)0);

            // These subkey names have no placeholder, so String.Format returns them unchanged. The
            // key is opened relative to the plan key.
            string strKey_RegSrcFile = String.Format(RegString.REG_KEY_PLANx_SRCFILE, nPlan);
            using (var rgSrcFile = rgKeyPlan.OpenSubKey(strKey_RegSrcFile))
            {
                // The names are assumed to run F0 to F(n-1) with no gaps, where n is the value
                // count. SavePlan keeps this true by deleting and rewriting the subkey.
                for (int i = 0; i < rgSrcFile.ValueCount; i++)
                {
                    plan.SrcFileList.Add((string)rgSrcFile.GetValue(String.Format("F{0}", i)));
                }
            }

            string strKey_SrcFolder = String.Format(RegString.REG_KEY_PLANx_SRCFOLDER, nPlan);
            using (var rgSrcFolder = rgKeyPlan.OpenSubKey(strKey_SrcFolder))
            {
                for (int i = 0; i < rgSrcFolder.ValueCount; i++)
                {
                    plan.SrcFolderList.Add((string)rgSrcFolder.GetValue(String.Format("F{0}", i)));
                }
            }

            // The schedule subkey is optional. When it is missing, SchedProperty keeps the state
            // PlanVM gave it.
            string strKey_SchedProperty = String.Format(RegString.REG_KEY_PLANx_SCHEPROPERTY, nPlan);
            using(var rgSchedProperty = rgKeyPlan.OpenSubKey(strKey_SchedProperty))
            {
                if(rgSchedProperty != null)
                {
                    byte[] arrByte = new byte[31];
                    // These reads have no default, so a schedule key that lacks any of them throws
                    // on the int cast.
                    plan.SchedProperty.Year = (int)rgSchedProperty.GetValue(RegString.REG_VALUE_SCHEDULE_YY);
                    plan.SchedProperty.Month = (int)rgSchedProperty.GetValue(RegString.REG_VALUE_SCHEDULE_MO);
                    plan.SchedProperty.Day = (int)rgSchedProperty.GetValue(RegString.REG_VALUE_SCHEDULE_DD);
                    plan.SchedProperty.Hour = (int)rgSchedProperty.GetValue(RegString.REG_VALUE_SCHEDULE_HH);
                    plan.SchedProperty.Min = (int)rgSchedProperty.GetValue(RegString.REG_VALUE_SCHEDULE_MI);
                    plan.SchedProperty.Rtype = (int)rgSchedProperty.GetValue(RegString.REG_VALUE_SCHEDULE_RTYPE);
                    // Value names W1 to W7 map to ScheWeek indexes 0 to 6.
                    for (int i = 0; i < 7; i++)
                    {
                        plan.SchedProperty.ScheWeek[i] = Convert.ToBoolean(rgSchedProperty.GetValue(String.Format("W{0}", i + 1), false));
                    }

                    // DOMB holds one byte per day of the month. Only bytes equal to 1 set the day
                    // to true; any other byte leaves that ScheMonth entry as it was.
                    arrByte = (byte[])rgSchedProperty.GetValue(RegString.REG_VALUE_SCHEDULE_DOMB);
                    if(arrByte != null)
                    {
                        for(int i=0; i < 31; i++)
                        {
                            if(arrByte[i] == 1)
                            {
                                plan.SchedProperty.ScheMonth[i] = true;
                            }
                        }
                    }
                    
                }
            }

            // The defaults are replaced with one FilterType per category, in
            // REG_KEY_FILTER_CATEGORY order. The array index becomes the FilterType.Category.
            string strFilter = String.Format(RegString.REG_KEY_PLANx_FILTER, nPlan);
            using(var rgFilter = rgKeyPlan.OpenSubKey(strFilter))
            {
                if(rgFilter != null)
                {
                    plan.ExclusionFilter.Clear();
                    for (int i = 0; i < RegString.REG_KEY_FILTER_CATEGORY.Length; i++)
                    {
                        using (var rgValueFilter = rgFilter.OpenSubKey(RegString.REG_KEY_FILTER_CATEGORY[i]))
                        {
                            // A missing Enable value gives Convert.ToBoolean a null, which returns
                            // false.
                            bool bEnable = Convert.ToBoolean(rgValueFilter.GetValue(RegString.REG_VALUE_ENABLE));
                            FilterType filterType = new FilterType((FilterType.Category)i, bEnable);
                            // Each category key holds the Enable value plus extension values named
                            // 0, 1, 2 and so on, so ValueCount - 1 is the number of extensions.
                            // For example, Enable plus "0" and "1" gives a count of 3, which reads
                            // indexes 0 and 1.
                            for (int j = 0; j < rgValueFilter.ValueCount - 1; j++)
                            {
                                string extName = (string)rgValueFilter.GetValue(Convert.ToString(j));
                                if (extName == null)
                                    continue;

                                // A repeated extension name is merged into one entry. Every
                                // extension read back is enabled, because SavePlan writes only
                                // enabled ones.
                                var v = filterType.FilterExtlist.FirstOrDefault(f => f.ExtFileName == extName);
                                if(v == null)
                                {
                                    v = new FilterType.FilterExt(extName, true);
                                    filterType.FilterExtlist.Add(v);
                                }

                                v.Enable = true;

                            }
                            plan.ExclusionFilter.Add(filterType);
                        }
                    }
                }
            }

            // The inclusion filter uses the same layout and rules as the exclusion filter above,
            // under its own subkey.
            string strIncFilter = String.Format(RegString.REG_KEY_PLANx_INCLUSION_FILTER, nPlan);
            using (var rgIncFilter = rgKeyPlan.OpenSubKey(strIncFilter))
            {
                if (rgIncFilter != null)
                {
                    plan.InclusionFilter.Clear();
                    for (int i = 0; i < RegString.REG_KEY_FILTER_CATEGORY.Length; i++)
                    {
                        using (var rgValueIncFilter = rgIncFilter.OpenSubKey(RegString.REG_KEY_FILTER_CATEGORY[i]))
                        {
                            bool bEnable = Convert.ToBoolean(rgValueIncFilter.GetValue(RegString.REG_VALUE_ENABLE));
                            FilterType filterType = new FilterType((FilterType.Category)i, bEnable);
                            for (int j = 0; j < rgValueIncFilter.ValueCount - 1; j++)
                            {
                                string extName = (string)rgValueIncFilter.GetValue(Convert.ToString(j));
                                if (extName == null)
                                    continue;

                                var v = filterType.FilterExtlist.FirstOrDefault(f => f.ExtFileName == extName);
                                if (v == null)
                                {
                                    v = new FilterType.FilterExt(extName, true);
                                    filterType.FilterExtlist.Add(v);
                                }

                                v.Enable = true;

                            }
                            plan.InclusionFilter.Add(filterType);
                        }
                    }
                }
            }

            rgKeyPlan.Close();

            return plan;
        }

        /// <summary>
        /// Writes the plan under its PlanNum key, creating or overwriting values. The source lists
        /// and filter categories are written afresh, so entries left from earlier saves are not
        /// read back.
        /// </summary>
        public static void SavePlan(PlanVM savePlan)
        {
            // The key is chosen by PlanNum, so saving two plans with the same number makes the
            // second overwrite the first.
            RegistryKey rgKeyPlan = Registry.CurrentUser.CreateSubKey(String.Format(RegString.REG_KEY_PLANx, savePlan.PlanNum));
            if (rgKeyPlan == null)
                return;

            rgKeyPlan.SetValue(RegString.REG_VALUE_DEST, savePlan.DesFolder);
            rgKeyPlan.SetValue(RegString.REG_VALUE_MODE, savePlan.Mode);
            rgKeyPlan.SetValue(RegString.REG_VALUE_NUM, savePlan.PlanNum);
            rgKeyPlan.SetValue(RegString.REG_VALUE_PLANNAME, savePlan.PlanName);

            rgKeyPlan.SetValue(RegString.REG_VALUE_IP, savePlan.IP);
            rgKeyPlan.SetValue(RegString.REG_VALUE_MAC, savePlan.MAC);
            rgKeyPlan.SetValue(RegString.REG_VALUE_LAST_BACKUP_TIME, savePlan.LastBackupTime);
            rgKeyPlan.SetValue(RegString.REG_VALUE_NAS_NAME, savePlan.NasName);
            // Passing DWord makes the registry store the bool as 1 or 0, which is the form
            // LoadPlan reads back with Convert.ToBoolean.
            rgKeyPlan.SetValue(RegString.REG_VALUE_OVERWRITE, savePlan.OverWrite, RegistryValueKind.DWord);
            rgKeyPlan.SetValue(RegString.REG_VALUE_IS_SYNC_DEL, savePlan.IsSyncDel, RegistryValueKind.DWord);
            rgKeyPlan.SetValue(RegString.REG_VALUE_TARGET, savePlan.Target);
            rgKeyPlan.SetValue(RegString.REG_VALUE_PORT, savePlan.Port);
            rgKeyPlan.SetValue(RegString.REG_VALUE_FTP_TYPE, savePlan.FTPType);
            rgKeyPlan.SetValue(RegString.REG_VALUE_FTP_MODE, savePlan.FTPMode);
            rgKeyPlan.SetValue(RegString.REG_VALUE_USERNAME, savePlan.UserName);
            // This must use the same key as the Decrypt_String_CS call in LoadPlan, or the saved
            // password will not read back.
            rgKeyPlan.SetValue(RegString.REG_VALUE_PASSWORD, CCryptoAPI.Encrypt_String_CS(savePlan.PassWord, RegString.REG_ENCRYPT_KEY));
            rgKeyPlan.SetValue(RegString.REG_VALUE_SHARE, savePlan.ShareFolder);
            rgKeyPlan.SetValue(RegString.REG_VALUE_RETRY_ENABLE, savePlan.Retry_Enable, RegistryValueKind.DWord);
            rgKeyPlan.SetValue(RegString.REG_VALUE_RETRY_TIME, savePlan.Retry_Time);
            rgKeyPlan.SetValue(RegString.REG_VALUE_RETRY_TIME_INTERVAL, savePlan.Retry_TimeInterval);
            rgKeyPlan.SetValue(RegString.REG_VALUE_RETRY_TIME_OUT, savePlan.Retry_TimeOut);
            rgKeyPlan.SetValue(RegString.REG_VALUE_RETRY_TIME_SLICE, savePlan.Retry_TimeSlice);
            rgKeyPlan.SetValue(RegString.REG_VALUE_RETRY_TYPE, savePlan.Retry_Type);
            rgKeyPlan.SetValue(RegString.REG_VALUE_FILTER_ENABLE, savePlan.IsEnableFilter, RegistryValueKind.DWord);
            rgKeyPlan.SetValue(RegString.REG_VALUE_SHUTDOWNMODE, savePlan.ShutdownMode, RegistryValueKind.DWord);

            string strKey_RegSrcFile = String.Format(RegString.REG_KEY_PLANx_SRCFILE, savePlan.PlanNum);
            // Deleting first removes names from a longer earlier list. For example, a plan that
            // had five files and now has three loses F3 and F4. The false argument stops an error
            // when the subkey is absent.
            rgKeyPlan.DeleteSubKey(strKey_RegSrcFile, false);
            using (var rgSrcFile = rgKeyPlan.CreateSubKey(strKey_RegSrcFile))
            {
                for(int i = 0; i < savePlan.SrcFileList.Count; i++)
                {
                    rgSrcFile.SetValue(String.Format("F{0}", i), savePlan.SrcFileList[i]);
                }
            }

            string strKey_SrcFolder = String.Format(RegString.REG_KEY_PLANx_SRCFOLDER, savePlan.PlanNum);
            rgKeyPlan.DeleteSubKey(strKey_SrcFolder, false);
            using (var rgSrcFolder = rgKeyPlan.CreateSubKey(strKey_SrcFolder))
            {
                for (int i = 0; i < savePlan.SrcFolderList.Count; i++)
                {
                    rgSrcFolder.SetValue(String.Format("F{0}", i), savePlan.SrcFolderList[i]);
                }
            }

            string strKey_SchedProperty = String.Format(RegString.REG_KEY_PLANx_SCHEPROPERTY, savePlan.PlanNum);
            // The schedule key is not deleted; its fixed set of values is simply overwritten each
            // time.
            using (var rgSchedProperty = rgKeyPlan.CreateSubKey(strKey_SchedProperty))
            {
                if(rgSchedProperty != null)
                {
                    byte[] arrDOMB = new byte[31];
                    rgSchedProperty.SetValue(RegString.REG_VALUE_SCHEDULE_YY, savePlan.SchedProperty.Year);
                    rgSchedProperty.SetValue(RegString.REG_VALUE_SCHEDULE_MO, savePlan.SchedProperty.Month);
                    rgSchedProperty.SetValue(RegString.REG_VALUE_SCHEDULE_DD, savePlan.SchedProperty.Day);
                    rgSchedProperty.SetValue(RegString.REG_VALUE_SCHEDULE_HH, savePlan.SchedProperty.Hour);
                    rgSchedProperty.SetValue(RegString.REG_VALUE_SCHEDULE_MI, savePlan.SchedProperty.Min);
                    rgSchedProperty.SetValue(RegString.REG_VALUE_SCHEDULE_RTYPE, savePlan.SchedProperty.Rtype);

                    for (int i = 0; i < 7; i++)
                    {
                        rgSchedProperty.SetValue(String.Format("W{0}", i + 1), savePlan.SchedProperty.ScheWeek[i], RegistryValueKind.DWord);
                    }

                    for (int i = 0; i < 31; i++)
                    {
                        // Convert.ToByte maps true to 1 and false to 0, which matches the == 1
                        // test used when loading.
                        arrDOMB[i] = Convert.ToByte(savePlan.SchedProperty.ScheMonth[i]);
                    }

                    rgSchedProperty.SetValue(RegString.REG_VALUE_SCHEDULE_DOMB, arrDOMB);                  
                }               
            }
            
            string strFilter = String.Format(RegString.REG_KEY_PLANx_FILTER, savePlan.PlanNum);
            using(var rgFilter = rgKeyPlan.CreateSubKey(strFilter))
            {
                // Each category key is deleted and recreated, so extensions that were removed or
                // disabled since the last save disappear.
                for (int j = 0; j < RegString.REG_KEY_FILTER_CATEGORY.Length; j++)
                {                   
                    rgFilter.DeleteSubKey(RegString.REG_KEY_FILTER_CATEGORY[j], false);
                    using (var rgValueFilter = rgFilter.CreateSubKey(RegString.REG_KEY_FILTER_CATEGORY[j]))
                    {
                        // With an empty filter list, each category key is left empty. Loading it
                        // back then gives a disabled category with no extensions.
                        if (savePlan.ExclusionFilter.Count == 0)
                            continue;

                        // The list is indexed by category position, so a non-empty filter list
                        // must hold one FilterType per category, in REG_KEY_FILTER_CATEGORY order.
                        rgValueFilter.SetValue(RegString.REG_VALUE_ENABLE, savePlan.ExclusionFilter[j].Enable, RegistryValueKind.DWord);
                        // t counts only the enabled extensions, so the value names stay
                        // contiguous. For example, enabled a, disabled b and enabled c are written
                        // as "0"=a and "1"=c.
                        for(int i = 0, t = 0; i < savePlan.ExclusionFilter[j].FilterExtlist.Count; i++)
                        {
                            if (savePlan.ExclusionFilter[j].FilterExtlist[i].Enable)
                                rgValueFilter.SetValue(Convert.ToString(t++), savePlan.ExclusionFilter[j].FilterExtlist[i].ExtFileName);
                        }
                    }

                }
            }

            string strIncFilter = String.Format(RegString.REG_KEY_PLANx_INCLUSION_FILTER, savePlan.PlanNum);
            using (var rgIncFilter = rgKeyPlan.CreateSubKey(strIncFilter))
            {
                for (int j = 0; j < RegString.REG_KEY_FILTER_CATEGORY.Length; j++)
                {
                    rgIncFilter.DeleteSubKey(RegString.REG_KEY_FILTER_CATEGORY[j], false);
                    using (var rgValueIncFilter = rgIncFilter.CreateSubKey(RegString.REG_KEY_FILTER_CATEGORY[j]))
                    {
                        // The same precondition applies here: a non-empty InclusionFilter needs
                        // one entry per category, in array order.
                        if (savePlan.InclusionFilter.Count == 0)
                            continue;

                        rgValueIncFilter.SetValue(RegString.REG_VALUE_ENABLE, savePlan.InclusionFilter[j].Enable, RegistryValueKind.DWord);
                        for (int i = 0, t = 0; i < savePlan.InclusionFilter[j].FilterExtlist.Count; i++)
                        {
                            if (savePlan.InclusionFilter[j].FilterExtlist[i].Enable)
                                rgValueIncFilter.SetValue(Convert.ToString(t++), savePlan.InclusionFilter[j].FilterExtlist[i].ExtFileName);
                        }
                    }

                }
            }

            rgKeyPlan.Close();
        }

        public static void DeletePlan(PlanVM delPlan)
        {
            // The whole plan tree is removed, including the source, schedule and filter subkeys.
            // The false argument means a missing plan raises no error.
            Registry.CurrentUser.DeleteSubKeyTree(String.Format(RegString.REG_KEY_PLANx, delPlan.PlanNum), false);
        }

        #endregion

        #region public static CommonSettingVM LoadCommonSetting()
        /// <summary>
        /// OpenSubKey does not create the settings key. When the key or its value is missing,
        /// IsAutoStart stays false.
        /// </summary>
        public static CommonSettingVM LoadCommonSetting()
        {
            CommonSettingVM viewmodel = new CommonSettingVM();
            using (var key = Registry.CurrentUser.OpenSubKey(RegString.REG_KEY_SETTING))
            {
                if(key != null)
                {
                    viewmodel.IsAutoStart = Convert.ToBoolean(key.GetValue(RegString.REG_VALUE_SETTING_START, false));
                }
            }

            return viewmodel;
        }
        #endregion

        #region public static void SaveCommonSetting()
        /// <summary>
        /// Saves the global CommonSetting rather than taking a parameter, so callers must update
        /// Settings.CommonSetting before calling.
        /// </summary>
        public static void SaveCommonSetting()
        {
            RegistryKey rgKey = Registry.CurrentUser.CreateSubKey(RegString.REG_KEY_SETTING);
            if (rgKey == null)
                return;

            // Any existing value is removed first, with no error if it is absent, and then written
            // again as DWord 0 or 1.
            rgKey.DeleteValue(RegString.REG_VALUE_SETTING_START, false);
            rgKey.SetValue(RegString.REG_VALUE_SETTING_START, Common.SettingCtrl.Settings.CommonSetting.IsAutoStart, RegistryValueKind.DWord);            

            rgKey.Close();
            return;
        }
        #endregion

        #region public static string Get_Current_Version()
        /// <summary>
        /// Prefers a string value named RD_Version under the application's root key. When that
        /// value is absent, it falls back to the entry assembly's version.
        /// </summary>
        public static string Get_Current_Version()
        {
            // CreateSubKey creates the root key if it is missing, rather than just opening it.
            RegistryKey rgKey = Registry.CurrentUser.CreateSubKey(@"Software\DALTANIA\Backup Plan");

            string sVersion = null;
            if (rgKey != null)
            {
                string s = (string)rgKey.GetValue("RD_Version", null);
                if (s == null)
                    sVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
                else
                    sVersion = s;
            }

            rgKey.Close();

            return sVersion;
        }
        #endregion
    }
}
