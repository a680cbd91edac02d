/*
 * Runs every FileUpExec.exe found one folder below Program Files\TempToolExec on each logical
 * drive, passing " repairCode" as the argument. Check queues this work on the thread pool and
 * returns the base Repair result at once, so its result does not show whether any tool ran. The
 * background worker runs the tools one at a time, waiting for each to exit before it starts the
 * next. An error on one drive moves on to the next drive, and any other error ends the worker
 * silently.
 */
using IPCCheckServer.Bizlogic;
using MessageObject;
using System;
using System.Collections.Generic;

namespace IPCCheckServer.CheckBizlogic
{
    public class ExecTools_i : CheckBase
    {
        public override ChkMsg Check(object state)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RepairToolReg));
            return base.Repair(state);
        }

        private void RepairToolReg(object state)
        {
            try
            {
                // GetLogicalDrives returns roots like "C:\", so the folder path is appended
                // without a separator.
                List<string> drives = new List<string>(System.IO.Directory.GetLogicalDrives());//获取所有逻辑磁盘的名称。
                foreach (string item in drives)
                {
                    System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(item + "Program Files\\TempToolExec");
                    try
                    {
                        // These calls throw when the folder is absent or unreadable, and the catch
                        // below then moves to the next drive; only the GetDirectories result is
                        // used.
                        directory.GetFiles();
                        var dirs = directory.GetDirectories();
                        directory.GetFileSystemInfos();

                        foreach (var dir in dirs)
                        {
                            // Each subfolder of the tool folder may hold one FileUpExec.exe.
                            var tempPath = item + "Program Files\\TempToolExec\\" + dir.Name + "\\FileUpExec.exe";
                            if (System.IO.File.Exists(tempPath))
                            {
                                System.Diagnostics.Process exeStart;
                                DoActionTool(out exeStart, tempPath);
                                // A null process means Start failed, and that file is skipped.
                                if (exeStart != null)
                                {
                                    // Blocks the worker thread until the tool exits, which keeps
                                    // the tools sequential.
                                    exeStart.WaitForExit();
                                    exeStart.Close();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets exep to the started process, or to null if setup or Start threw; UseShellExecute
        /// must be false for CreateNoWindow to take effect.
        /// </summary>
        public void DoActionTool(out System.Diagnostics.Process exep, string filePath)
        {
            exep = new System.Diagnostics.Process();
            try
            {
                exep.StartInfo.FileName = filePath;
                exep.StartInfo.Arguments = " repairCode";
                exep.StartInfo.CreateNoWindow = true;
                exep.StartInfo.UseShellExecute = false;
                exep.Start();
            }
            catch (Exception)
            {
                exep = null;
            }
        }

        public override ChkMsg Repair(object obj)
        {
            return base.Repair(obj);
        }

    }
}
