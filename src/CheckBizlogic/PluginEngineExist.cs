/*
 * Checks that listed plug-ins and engines are absent. Each class reads a comma list from Controls
 * and probes every entry, either in the registry or in the system folder. Check passes only when
 * nothing is found, and rtnMsg carries the found entries joined by commas. PluginExist's Repair
 * deletes the found ProgIDs' keys and then runs Check again, so its result reflects the registry
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using MessageObject;
using MessageObject.Bizlogic;
using Microsoft.Win32;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// 不允许安装的插件: none of the ProgIDs in Controls["不允许安装的插件"] is registered. Repair
    /// removes their registration.
    /// </summary>
    public class PluginExist : CheckBase
    {
        private static string[] Registered()
        {
            return DetectionContext.CommaList(DetectionContext.Instance.Controls["不允许安装的插件"]).Where(p =>
            {
                Guid clsid;
                RegHelper.CLSIDFromProgID(p, out clsid);
                return clsid != Guid.Empty;
            }).ToArray();
        }

        public override ChkMsg Check(object param)
        {
            string[] found = Registered();
            return new ChkMsg { rtnResut = found.Length == 0, rtnMsg = string.Join(",", found) };
        }

        public override ChkMsg Repair(object param)
        {
            foreach (string progId in Registered())
            {
                // The false argument keeps an already removed ProgID from throwing, so one missing
                // key does not stop the rest being deleted.
                Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
            }
            return Check(param);
        }
    }

    /// <summary>不允许安装的引擎: none of the files in Controls["不允许安装的引擎"] is in the system folder.</summary>
    public class EngineExist : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            // Entries are file names combined with Environment.SystemDirectory, so an entry with a
            // path of its own would not be looked up there.
            string[] found = DetectionContext.CommaList(DetectionContext.Instance.Controls["不允许安装的引擎"])
                .Where(f => File.Exists(Path.Combine(Environment.SystemDirectory, f))).ToArray();
            return new ChkMsg { rtnResut = found.Length == 0, rtnMsg = string.Join(",", found) };
        }
    }
}
