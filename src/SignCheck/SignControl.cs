/*
 * Loads an IPdf implementation from SignatureCheck.dll in the startup folder on first use and
 * caches it in a static field for the whole process. The type name comes from
 * DetectionContext.Instance.SignatureCheckType. CopyPDFFile copies a PDF to a uniquely named file
 * under a Temp folder beside it.
 */
using System;
using System.IO;
using System.Reflection;
using Alvorio.ZTB.WebControls.EpDocShowCtl;
using MessageObject;
using MessageObject.Bizlogic;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace IPCCheckServer.SignCheck
{
    /// <summary>
    /// 电子印章控件实例
    /// </summary>
    public class SignControl
    {
        private static IPdf m_Instance;
        /// <summary>
        /// 当前电子印章接口实例
        /// </summary>
        public static IPdf Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (m_Instance == null)
                {
                    Assembly assembly = Assembly.LoadFrom(Application.StartupPath + "\\SignatureCheck.dll");
                    // Concatenating with "" turns a null setting into an empty name, so lookup
                    // fails instead of throwing on null.
                    string typeName = "" + DetectionContext.Instance.SignatureCheckType;
                    Type staticType = assembly.GetType(typeName);
                    if (staticType != null)
                    {
                        // If the type does not implement IPdf, this stays null and the load is
                        // retried on the next access.
                        m_Instance = Activator.CreateInstance(staticType) as IPdf;
                    }
                    else
                    {
                        throw new Exception("没有安装电子印章客户端，请先联系管理部门安装注册相应的电子印章客户端");
                    }
                }
                return m_Instance;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CopyPDFFile(string dicPath, string fileName)
        {
            // For dicPath "C:\docs" and fileName "a.pdf", the copy goes to
            // "C:\docs\Temp\{guid}.pdf".
            string filefullName = Path.Combine(dicPath, fileName);
            FileInfo fileInfo = new FileInfo(filefullName);
            if (!Directory.Exists(fileInfo.DirectoryName))            
                Directory.CreateDirectory(fileInfo.DirectoryName);
            FileOpi.CreateDir(fileInfo.DirectoryName + @"\Temp\", false);
            string file = fileInfo.DirectoryName + @"\Temp\" + Guid.NewGuid().ToString() + ".pdf";
            // The GUID name keeps copies from colliding; the source file must already exist.
            File.Copy(filefullName, file);
            return file;
        }
    }

   
}
