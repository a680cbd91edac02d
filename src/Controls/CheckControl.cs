/*
 * Detects installed COM controls and trusted root certificates through one shared instance.
 * Instance is built on first access by looking up a type named by
 * DetectionContext.Instance.SignatureName in the IPCCheckServer.Controls namespace of this
 * assembly. If no such type exists, it falls back to a plain CheckControl, so a subclass can
 * override the virtual checks. Each control check reads a ProgID from
 * DetectionContext.Instance.Controls, resolves it to a CLSID, and treats a resolved CLSID as
 * installed.
 */
using System;
using System.Reflection;
using MessageObject;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace IPCCheckServer.Controls
{
    public class CheckControl
    {
         
        /// <summary>
        /// Holds the single instance; it is set on first access to Instance and reused afterwards.
        /// </summary>
        static CheckControl m_Instance = null;
        public static CheckControl Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    Assembly asm = Assembly.GetExecutingAssembly();
                    string ClassString = DetectionContext.Instance.SignatureName;
                    string FullClass = "IPCCheckServer.Controls." + ClassString;

                    // Activator.CreateInstance below needs the found type to have a public
                    // parameterless constructor.
                    Type t = asm.GetType(FullClass);
                    if (t != null)
                        m_Instance = Activator.CreateInstance(t) as CheckControl;
                    else
                        m_Instance = new CheckControl();
                }
                return m_Instance;
            }
        }
        /// <summary>
        /// 检测逻辑基础类
        /// </summary>
        /// <param name="ProgID">控件的ProgID</param>
        /// <returns></returns>
        private bool Check(string ProgID)
        {
            Guid clsid = new Guid();
            MessageObject.Bizlogic.RegHelper.CLSIDFromProgID(ProgID, out clsid);
            if (clsid.ToString("B") != "{00000000-0000-0000-0000-000000000000}") //如果找到的注册项不存在,那么就是返回"{00000000-0000-0000-0000-000000000000}",所以要取反
                return true;
            else
                return false;
        }
        private string GetVersion(string ProgID)
        {
            Guid clsid = new Guid();
            // GetVersion repeats the lookup in Check, then passes the CLSID to
            // RegHelper.GetVersion in the default hyphenated form without braces; an unresolved
            // ProgID returns an empty string.
            MessageObject.Bizlogic.RegHelper.CLSIDFromProgID(ProgID, out clsid);
            if (clsid.ToString("B") != "{00000000-0000-0000-0000-000000000000}")
                return MessageObject.Bizlogic.RegHelper.GetVersion(clsid.ToString());
            else
                return "";
        }
        /// <summary>
        /// 签名控件检测
        /// </summary>
        public virtual bool CheckSignature()
        {
            return this.Check(DetectionContext.Instance.Controls["签名控件"]);
        }
        /// <summary>
        /// 获得签名控件版本
        /// </summary>
        /// <returns></returns>
        public virtual string GetSignatureVersion()
        {
            return this.GetVersion(DetectionContext.Instance.Controls["签名控件"]);
        }
        /// <summary>
        /// 解密控件检测
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckDecryptObj()
        {
            return this.Check(DetectionContext.Instance.Controls["验证控件"]);
        }
        /// <summary>
        /// 获得解密控件版本
        /// </summary>
        /// <returns></returns>
        public virtual string GetDecryptObjVersion()
        {
            return this.GetVersion(DetectionContext.Instance.Controls["验证控件"]);
        }
        /// <summary>
        /// 证书读取控件
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckKeyObj()
        {
            return this.Check(DetectionContext.Instance.Controls["KEY读取控件"]);
        }
        /// <summary>
        /// 获得证书读取控件版本
        /// </summary>
        /// <returns>返回版本号,如果没有安装就返回空</returns>
        public virtual string GetKeyObjVersion()
        {
            return this.GetVersion(DetectionContext.Instance.Controls["KEY读取控件"]);
        }
        /// <summary>
        /// Returns true in this class; a subclass can override it to return false.
        /// </summary>
        public virtual bool IsShowRoot()
        {
            return true;
        }
        /// <summary>
        /// 根证书检测
        /// </summary>
        /// <returns>返回根证书是否安装</returns>
        public virtual bool CheckRoot(string RootName)
        {
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);  //打开证书库指定的模式
            X509Certificate2Enumerator CryptCert = store.Certificates.GetEnumerator();
            while (CryptCert.MoveNext())
            {
                X509Certificate2 Cert = CryptCert.Current;
                // IndexOf must be greater than zero, so RootName matches only after the first
                // character of Subject: with Subject "CN=Root, O=Org", RootName "Root" gives 3 and
                // matches, while "CN=Root" gives 0 and does not.
                if (Cert.Subject.IndexOf(RootName) > 0)
                {
                    // The store is closed before returning on both the found and the not-found
                    // paths.
                    store.Close();
                    return true;
                }
            }
            store.Close();
            return false;
        }
    }
}
