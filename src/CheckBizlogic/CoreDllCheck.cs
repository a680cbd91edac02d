/*
 * Verifies that two core DLLs and a version marker are installed at the required levels. Check
 * gets the OS bitness through WMI, falling back to pointer size, to pick the system DLL folder. It
 * then requires a registered type library, reads the file versions of both DLLs and compares them
 * through ComparerVersion with FormPrintVer and DocHandlerDllVer. Last, the file named by
 * OcxVersionFileName must contain OcxVersion. The first failed step returns a failing ChkMsg, most
 * with a reason under rtnExtends.
 */
using System;
using System.Management;
using System.Diagnostics;
using MessageObject;
using MessageObject.Bizlogic;
using Microsoft.Win32;
using System.IO;
using System.Collections.Generic;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethodAttribute(GName = CheckGroup.e控件检测, Des_CN = "核心组件检测", Xh = 5, AreaFlag = "nomoralCo")]
    public class CoreDllCheck : CheckBase
    {

        public override ChkMsg Check(object param)
        {
            string osArchitecture = string.Empty;
            try
            {
                ConnectionOptions oConn = new ConnectionOptions();
                ManagementScope scope = new ManagementScope("\\\\localhost\\root\\CIMV2", oConn);
                ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, objectQuery);
                ManagementObjectCollection managementObjectCollection = searcher.Get();
                // Only the OSArchitecture text of the last returned object is kept; any exception
                // here, including a missing property, moves to the pointer-size fallback.
                foreach (ManagementObject obj in managementObjectCollection)
                {
                    osArchitecture = obj["OSArchitecture"].ToString();
                }
            }
            catch (Exception)
            {
                // Pointer size shows process bitness, not OS bitness; only a "64" in the string
                // counts for the test below.
                if (IntPtr.Size == 4)
                {
                    osArchitecture = "32 位";
                }
                else if (IntPtr.Size == 8)
                {
                    osArchitecture = "64位";
                }
                else
                {
                    return new ChkMsg()
                    {
                        rtnResut = false,
                        rtnMsg = "获取操作系统失败"
                    };
                }
            }
            // This is the parent of the System folder: for C:\Windows\system32 it gives
            // C:\Windows, and Syswow64 or system32 is appended below.
            string sysPath = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.System));

            #region 判断文件夹是否存在
            // A 64-bit system ("64位", "64-bit") keeps the 32-bit DLLs in Syswow64; any other
            // string selects system32.
            if (osArchitecture.Contains("64"))
            {
                // Both branches require the same type library key, with version 1.0, before any
                // file is read.
                if (!RegHelper.IsRegistryExist(Registry.ClassesRoot, @"TypeLib\{9E4CD818-BE17-11D4-88BC-004005A07DE3}", "1.0"))
                {
                    return new ChkMsg()
                    {
                        rtnResut = false
                    };

                }
                sysPath += @"\Syswow64\";
            }
            else
            {
                if (!RegHelper.IsRegistryExist(Registry.ClassesRoot, @"TypeLib\{9E4CD818-BE17-11D4-88BC-004005A07DE3}", "1.0"))
                {
                    return new ChkMsg()
                    {
                        rtnResut = false
                    };

                }
                sysPath += @"\system32\";
            }
            #endregion
            //获取版本信息
            List<string> lstVersion = new List<string>();//获取DLL 文件版本 为了比较
            // Index 0 holds FormPrint.dll and index 1 holds ePointDocHandle.dll; the comparisons
            // below rely on that order.
            FileVersionInfo[] versionInfo = new FileVersionInfo[2];
            try
            {
                versionInfo[0] = FileVersionInfo.GetVersionInfo(sysPath + @"FormPrint.dll");
                versionInfo[1] = FileVersionInfo.GetVersionInfo(sysPath + @"ePointDocHandle.dll");

                for (int i = 0; i < versionInfo.Length; i++)
                {
                    lstVersion.Add(versionInfo[i].FileMajorPart + "." + versionInfo[i].FileMinorPart + "." + versionInfo[i].FileBuildPart + "." + versionInfo[i].FilePrivatePart);
                }
            }
            catch (Exception)
            {
                // A missing DLL or any error while reading either version fails the check with no
                // reason attached.
                return new ChkMsg()
                {
                    rtnResut = false
                };
            }
            #region 判断组件版本
            if (!ComparerVersion(lstVersion[0], DetectionContext.Instance.FormPrintVer))
            {
                return new ChkMsg()
                {
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string>() { { "崩溃原因", "“formprint.dll”本地安装的版本为" + lstVersion[0] } }
                };
            }
            if (!ComparerVersion(lstVersion[1], DetectionContext.Instance.DocHandlerDllVer))
            {
                return new ChkMsg()
                {
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string>() { { "崩溃原因", "“ePointDocHandle.dll”本地安装的版本为" + lstVersion[1] } }
                };
            }

            // The marker file must be in the same system folder as the DLLs, and its whole text is
            // read and searched for OcxVersion.
            if (!File.Exists(sysPath + DetectionContext.Instance.OcxVersionFileName))
            {
                return new ChkMsg()
                {
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string>() { { "崩溃原因", "本地缺少版本验证文件" } }
                };
            }
            FileStream fs = File.OpenRead(sysPath + DetectionContext.Instance.OcxVersionFileName); //OpenRead
            StreamReader m_streamReader = new StreamReader(fs);
            string streamReadLine = m_streamReader.ReadToEnd();
            fs.Close();
            m_streamReader.Close();

            // IndexOf is a substring search, so an OcxVersion of 1.2 is also found in a file that
            // contains 1.2.5.
            if (streamReadLine.IndexOf(DetectionContext.Instance.OcxVersion) < 0)
            {
                return new ChkMsg()
                {
                    rtnResut = false,
                    rtnExtends = new Dictionary<string, string>() { { "崩溃原因", "本地缺少版本验证文件" } }
                };
            }
            #endregion
            return new ChkMsg()
            {
                rtnResut = true
            };
        }
        private bool ComparerVersion(string now, string must)
        {
            string[] arrayNow = now.Split('.');
            string[] arrayMust = must.Split('.');
            for (int i = 0; i < arrayNow.Length; i++)
            {
                if (Convert.ToInt32(arrayNow[i]) > Convert.ToInt32(arrayMust[i]))
                {
                    return true;
                }
                else if (Convert.ToInt32(arrayNow[i]) < Convert.ToInt32(arrayMust[i]))
                {
                    return false;
                }
                else if (Convert.ToInt32(arrayNow[i]) == Convert.ToInt32(arrayMust[i]) && i == arrayNow.Length - 1)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
