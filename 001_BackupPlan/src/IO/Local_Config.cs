/*
 * Plain data holder with one public string field and no behavior.
 */
using System;

namespace BackupPlan.IO
{
    public class Local_Config
    {
        /// <summary>
        /// 儲存加密後的IP
        /// </summary>
        public String EncryptIP;
    }
}
