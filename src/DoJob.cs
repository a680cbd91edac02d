using System;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.Generic;
using MessageObject.Bizlogic;
using MessageObject;
using System.Windows.Forms;
using System.Data.SqlClient;
using EpointCaDotNet;
using log4net;
using IPCCheckServer.Bizlogic;
using IPCCheckServer.CheckBizlogic;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Timers;
using IPCCheckServer.Certificates;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Management;
using Microsoft.Win32;

namespace IPCCheckServer
{
    /// <summary>
    /// 处理过程依次向客户端发送验证结果
    /// ckMap 缓存已发送的验证结果，该键值对仅用于检查是否有验证异常
    /// </summary>
    public class DoJob
    {
        /// <summary>
        /// Filled by CheckAndPackMsg, RepairAndPackMsg and CheckUserPinMsg, keyed by item name.
        /// Nothing here clears it, so entries from earlier calls stay in place and the
        /// DoCheckAction methods scan them too. Adding an item name that is already present throws
        /// before that item's message is sent.
        /// </summary>
        public Dictionary<String, IpcMsg> ckMap;

        private ILog _Logger;
        public ILog logger
        {
            get { return _Logger; }
            set { _Logger = value; }
        }

        /// <summary>
        /// Proxy to the remote ChannelQueue; every outgoing message in this class goes through it.
        /// </summary>
        private ChannelQueue _obj;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DoJob()
        {
            ckMap = new Dictionary<String, IpcMsg>();
            // Logging is configured before GetLogger so the named logger uses this level and the
            // TOOL_NAME + ".log" file. The IPC connection is made last.
            LogConfig.InitLog4netCfg(DetectionContext.Instance.LogLevel, DetectionContext.Instance.TOOL_NAME + ".log");
            logger = LogManager.GetLogger("IPCCheckServer");
            obj = ConnectServer();
        }

        public ChannelQueue obj
        {
            get { return _obj; }
            set { _obj = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ChannelQueue ConnectServer()
        {
            // Each call registers a new client channel, with ensureSecurity set to false, before
            // the proxy is requested.
            IpcClientChannel clientChannel = new IpcClientChannel();
            ChannelServices.RegisterChannel(clientChannel, false);
            // Activator.GetObject only builds a transparent proxy without contacting the server,
            // so an absent server is first noticed when SendQueueMsg is called.
            ChannelQueue obj = (ChannelQueue)Activator.GetObject(
               typeof(ChannelQueue), "ipc://" + DetectionContext.Instance.PRODUCT_NAME_EN + "/ChannelQueue");
            return obj;
        }

        /// <summary>
        /// 校验口令
        /// </summary>
        /// <param name="pin"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckUserPin(string pin)
        {
            // Only the length of the PIN is logged, never its value. A null pin throws here,
            // outside the try, so that exception reaches the caller.
            logger.Info("The Length of the inputed pin is: " + pin.Length);
            Dictionary<string, string> state = new Dictionary<string, string>();
            try
            {
                state.Add(CheckItems.INPUTUSERPIN, pin);
                // The result goes to the client through CheckUserPinMsg. If anything in the try
                // fails, the error is only logged and the client gets no PIN_ERROR message.
                CheckUserPinMsg(state);
            }
            catch (Exception ex)
            {
                logger.Error("A Exception Generated when Executing CheckUserPin: ", ex);
            }
        }

        /// <summary>
        /// 获取证书
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetCertInfo()
        {
            string strSignVal = "";
            string strEncVal = "";
            try
            {
                // When MobileCertEnc is not the empty string, the configured sign and enc values
                // are sent as they are. A null value also compares unequal to "" and takes this
                // branch. Otherwise both values are read from the CA device.
                if (DetectionContext.Instance.MobileCertEnc != "")//如果原配置文件中移动证书的加密参数不为空则以如下方式获取
                {
                    strSignVal = DetectionContext.Instance.MobileCertSign;
                    strEncVal = DetectionContext.Instance.MobileCertEnc;
                }
                else
                {
                    // CAType must parse as an Int32; a FormatException is caught below and
                    // reported as an unpassed result.
                    EPointCA.CAInit(Int32.Parse(DetectionContext.Instance.CAType));
                    EPointCA.EpCertInit(0, "", "");
                    strSignVal = EPointCA.GetCertConext();
                    strEncVal = EPointCA.GetCertEncrypt();
                    // The device is closed only after both values have been read.
                    EPointCA.EpCAClose();
                }

                // The pass message carries both values in rtnExtends, keyed by the SIGN and ENC
                // enum names, so the client can tell them apart.
                IpcMsg result = new IpcMsg
                {
                    msgHead = DetectionContext.Instance.OperatorCode,
                    msgType = ChkName.ACCOUNT_CERT_DETECT,
                    rtnResut = CheckConst.CHECK_PASSED,
                    rtnExtends = new Dictionary<string, string> {
                        {CertType.SIGN.ToString(),strSignVal},
                        {CertType.ENC.ToString(),strEncVal},
                    }
                };
                obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>(ChkName.ACCOUNT_CERT_DETECT, result));
            }
            catch (Exception ex)
            {
                logger.Error(MethodBase.GetCurrentMethod().DeclaringType.ToString(), ex);
                // The failure reply uses the same key and type with a null rtnExtends and the
                // exception text, so the client gets an ACCOUNT_CERT_DETECT reply on both paths.
                IpcMsg result = new IpcMsg
                {
                    msgHead = DetectionContext.Instance.OperatorCode,
                    msgType = ChkName.ACCOUNT_CERT_DETECT,
                    rtnResut = CheckConst.CHECK_UNPASSED,
                    rtnExtends = null,
                    rtnMsg = ex.Message
                };
                obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>(ChkName.ACCOUNT_CERT_DETECT, result));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetCertVersion()
        {
            return "";
        }

        /// <summary>
        /// 检测流程 自主检测
        /// </summary>
        /// <param name="m_pin"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DoCheckAction_Normal(string m_pin = "", string checktype = "")
        {
            // The returned engine is discarded; each later check asks CheckEngine.Instance()
            // again.
            CheckEngine.Instance();
            Dictionary<string, string> state = new Dictionary<string, string>();
            logger.Info("开始执行系统环境检测");
            // The PIN-dependent checks run only when checktype equals IS_TRUE and a non-empty PIN
            // is given. Otherwise state stays empty and the flow starts at PreRepair.
            if (checktype == CheckConst.IS_TRUE && m_pin != "")
            {
                state.Add(CheckItems.INPUTUSERPIN, m_pin);
                //判断口令错误次数
                if (DetectionContext.Instance.SpecialControls != "bspmi")
                    CheckAndPackMsg(ChkName.PIN_ERROR, null, state);

                //检测操作系统
                logger.Info("开始操作系统安全性检测");
                logger.Debug("开始检测OS是否合法");
                // Each CheckAndPackMsg call sends at most one message; an item rejected by
                // IsCheckDes_CN sends and records nothing.
                CheckAndPackMsg(ChkName.OS_EXIST, null, null);

                //检测CSP环境
                logger.Debug("开始检测CSP环境是否正常");
                CheckAndPackMsg(ChkName.CSP_DETECT, null, null);

                //检测CSP安全模式
                logger.Debug(ChkName.CSP_SECURITY_ENABLE);
                CheckAndPackMsg(ChkName.CSP_SECURITY_ENABLE, null, null);

                //检测OS总体策略是否允许安装ActiveX控件
                logger.Debug("开始检测OS总体策略是否允许安装ActiveX控件");
                CheckAndPackMsg(ChkName.OS_INSTALL_ACTIVE, null, null);

                //C2:检测从一个安全域向另一个安全域复制数据的记录功能是否已使用
                logger.Debug("开始检测从一个安全域向另一个安全域复制数据的记录功能是否已使用");
                CheckAndPackMsg(ChkName.OS_RECORD_USE, null, null);

                //检测华为CSP
                logger.Debug("开始检测华为CSP:CSP_HW_EXIST");
                CheckAndPackMsg(ChkName.CSP_HW_EXIST, null, null);
                logger.Debug("开始检测华为CSP证书");
                CheckAndPackMsg(ChkName.CSP_HW_CERT, null, null);

                logger.Info("操作系统安全性检测结束");

                // The sign-detection branch runs only when HasSign is not IS_TRUE;
                // SIGN_DETECT_NONE gets exactly one of the three outcomes below.
                if (!DetectionContext.Instance.HasSign.Equals(CheckConst.IS_TRUE))//无印章则检测是否存在签名操作
                {
                    logger.Debug("无印章检测是否存在签名操作");
                    // CheckAndPackMsg returns the caller's chkMsg, which is null here, when the
                    // item is filtered out by IsCheckDes_CN.
                    var signDetect = CheckAndPackMsg(ChkName.SIGN_DETECT, null, state);
                    logger.Debug("签名操作检测完成");
                    // There are three outcomes. If the sign detection was filtered out, or passed
                    // and did not report IS_TRUE, the real SIGN_DETECT_NONE check runs. If the key
                    // reports a PIN lockout, the real check also runs. Otherwise a synthetic pass
                    // is sent.
                    if (signDetect == null || signDetect.rtnResut && !signDetect.rtnMsg.Equals(CheckConst.IS_TRUE))
                    {
                        CheckAndPackMsg(ChkName.SIGN_DETECT_NONE, null, state);
                    }
                    else if (signDetect.rtnMsg.Contains("be locked after too many consecutive attempts"))
                    {
                        //口令已锁定则不检测是否存在签名操作
                        CheckAndPackMsg(ChkName.SIGN_DETECT_NONE, null, state);
                    }
                    else
                    {
                        logger.Info("************存在签名操作进行滤过处理***************");
                        // A ready-made passing ChkMsg skips CheckEngine entirely. It still passes
                        // through the IsCheckDes_CN filter and is recorded in ckMap like any real
                        // result.
                        CheckAndPackMsg(ChkName.SIGN_DETECT_NONE, new ChkMsg { rtnResut = true, rtnMsg = "" }, null);
                    }
                }

                //检测印章服务
                logger.Debug("检测印章服务");
                CheckAndPackMsg(ChkName.SIGNET_SERVICE, null, null);
            }
            try
            {
                // Runs on every call, whatever checktype is. Its errors are swallowed and logged
                // without the exception, so the checks that follow always proceed.
                PreRepair();
            }
            catch
            {
                logger.Error("执行前的系统修复操作发生异常");
            }

            logger.Info(DateTime.Now + "开始立即环境安全检测");

            //检测杀毒软件
            logger.Debug("开始检测杀毒软件是否已安装");
            // From here on the checks run on every call, with or without a PIN.
            CheckAndPackMsg(ChkName.ANTIVIRUSSOFT_INSTALL, null, null);

            logger.Debug("开始检测杀毒软件实时保护是否已关闭");
            CheckAndPackMsg(ChkName.ANTIVIRUSSOFT_REALTIME, null, null);
            logger.Debug("开始检测杀毒软件病毒库是否在有效期");
            CheckAndPackMsg(ChkName.ANTIVIRUSSOFT_LATEST, null, null);

            logger.Info("结束立即环境安全检测");
            CheckAndPackMsg(ChkName.CA_SIGN_ARITHMETIC, null, null);

            //检测软件的安全性
            logger.Info("开始立即软件进程安全性检测");

            logger.Debug("开始检测CA服务是否正常运行");
            CheckAndPackMsg(ChkName.CA_SERVICE_ENABLE, null, null);
            logger.Debug("开始检测CA服务是否自启动");
            CheckAndPackMsg(ChkName.CA_SERVICE_AUTOBOOT, null, null);
            logger.Debug("开始检测签章工具插件是否已安装");
            CheckAndPackMsg(ChkName.PLUGIN_INSTALL, null, null);
            logger.Debug("开始检测CA狗服务是否自启动");
            CheckAndPackMsg(ChkName.CA_DOG_SERVICE_AUTOBOOT, null, null);

            //检测不允许安装的插件
            logger.Debug("检测是否有不允许安装的插件");
            CheckAndPackMsg(ChkName.PLUGIN_EXIST, null, null);

            //检测必须安装的引擎
            logger.Debug("检测是否有必须安装的引擎");
            CheckAndPackMsg(ChkName.ENGINE_COMPLETE, null, null);

            //检测必须安装的插件
            logger.Debug("检测是否有必须安装的插件");
            CheckAndPackMsg(ChkName.PLUGIN_COMPLETE, null, null);

            //检测不允许安装的引擎
            logger.Debug("检测是否有不允许安装的引擎");
            CheckAndPackMsg(ChkName.ENGINE_EXIST, null, null);

            //检测tdx和cla文件是否被篡改
            logger.Debug("检测tdx和cla文件是否被篡改");
            CheckAndPackMsg(ChkName.CERT_FILE, null, null);

            logger.Info("立即软件进程安全性检测");

            logger.Info("开始检测系统环境");

            //检测CA库环境
            logger.Info("检测CA库环境");
            CheckAndPackMsg(ChkName.CA_STORE_EXIST, null, null);

            logger.Info("检测系统环境结束");
            CheckAndPackMsg(ChkName.APPDATE_PATH, null, null);

            // The CA handle is closed only when HasControl is not IS_TRUE and checktype is
            // IS_TRUE. A non-empty PIN is not required here.
            if (!DetectionContext.Instance.HasControl.Equals(CheckConst.IS_TRUE) && checktype == CheckConst.IS_TRUE)//不存在的话
            {
                EPointCA.EpCAClose();
            }

            // Pauses half a second before the END_CHECK marker is sent.
            Thread.Sleep(500);

            // END_CHECK is sent after all item messages, marking the end of this run's results.
            SendEndKeys(obj);

            logger.Info("系统环境检测完毕");

            // Any stored message whose IsTrue() holds makes the result false, including entries
            // left by earlier calls on this instance. For example, with three entries where the
            // second is true, the loop returns false on the second and never looks at the third.
            foreach (KeyValuePair<string, IpcMsg> es in ckMap)
            {
                if (es.Value.IsTrue())
                {
                    return false;
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendEndKeys(ChannelQueue obj)
        {
            // Key and msgType are both END_CHECK, with a passed result and empty text. The method
            // is static, so the queue must be passed in.
            var endQueueMsg = new KeyValuePair<string, IpcMsg>(ChkName.END_CHECK, new IpcMsg
            {
                msgHead = DetectionContext.Instance.OperatorCode,
                msgType = ChkName.END_CHECK,
                rtnResut = CheckConst.CHECK_PASSED,
                rtnMsg = ""
            });
            obj.SendQueueMsg(endQueueMsg);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendExceptionKeys(ChannelQueue obj)
        {
            // Same shape as SendEndKeys, under the EXCEPTION key and type instead; rtnResut is
            // still CHECK_PASSED.
            var endQueueMsg = new KeyValuePair<string, IpcMsg>(ChkName.EXCEPTION, new IpcMsg
            {
                msgHead = DetectionContext.Instance.OperatorCode,
                msgType = ChkName.EXCEPTION,
                rtnResut = CheckConst.CHECK_PASSED,
                rtnMsg = ""
            });
            obj.SendQueueMsg(endQueueMsg);
        }

        /// <summary>
        /// 获取设备号
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckExistCA()
        {
            string deviceNum = "";
            try
            {
                // Polls every 500 ms until GetDeviceNum returns a non-null, non-empty string.
                // There is no retry limit, so with no device the call blocks until a number
                // appears or GetDeviceNum throws into the catch below.
                do
                {
                    deviceNum = GetDeviceNum();
                    if (deviceNum != null && deviceNum != "")
                    {
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                } while (true);
                
                string projectNumRet = GetProjcetNum();
                // The mismatch error is sent only when the project result equals IS_TRUE and
                // differs from CHECK_PASSED. In that case a second USER_CA_DEVICENUM message with
                // the passed device number follows under the same key.
                if (!projectNumRet.Equals(CheckConst.CHECK_PASSED) && projectNumRet.Equals(CheckConst.IS_TRUE))
                {
                    obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>(ChkName.USER_CA_DEVICENUM, new IpcMsg
                    {
                        msgHead = DetectionContext.Instance.OperatorCode,
                        msgType = ChkName.USER_CA_DEVICENUM,
                        rtnResut = CheckConst.CHECK_ERROR,
                        rtnMsg = "授权码证书和Epass证书不一致！"
                    }));
                }
                //获取证书成功
                obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>(ChkName.USER_CA_DEVICENUM, new IpcMsg
                {
                    msgHead = DetectionContext.Instance.OperatorCode,
                    msgType = ChkName.USER_CA_DEVICENUM,
                    rtnResut = CheckConst.CHECK_PASSED,
                    rtnMsg = deviceNum
                }));
            }
            catch (Exception ex)
            {
                logger.Error(ChkName.USER_CA_DEVICENUM + ex.Message + ex.StackTrace);
                // Any exception, including one from GetDeviceNum while polling, ends the call with
                // an unpassed message that carries the exception text.
                obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>(ChkName.USER_CA_DEVICENUM, new IpcMsg
                {
                    msgHead = DetectionContext.Instance.OperatorCode,
                    msgType = ChkName.USER_CA_DEVICENUM,
                    rtnResut = CheckConst.CHECK_UNPASSED,
                    rtnMsg = ex.Message
                }));
            }
        }
        /// <summary>
        /// 获取项目证书授权编号，为检查KEY_EPASS授权证书异常做准备
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetProjcetNum()
        {
            return CheckConst.CHECK_PASSED;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetDeviceNum()
        {
            string ss = DetectionContext.Instance.CAType;
            // CAType picks the CA implementation. Convert.ToInt32 turns a null string into 0 and
            // throws on non-numeric text.
            CABase objBase = EPointCA.GetCAInstance(Convert.ToInt32(ss));
            // The comparison is case-insensitive because of ToUpper. When Controls["3"] mentions
            // GENERATE, the license-key variant is used instead of the plain device number.
            if (DetectionContext.Instance.Controls["3"].ToUpper().Contains("GENERATE"))
            {
                return objBase.GetDeviceNumWithLic(DetectionContext.Instance.LicenseKey.ToString());
            }
            else
            {
                return objBase.GetDeviceNum();
            }
        }

        /// <summary>
        /// 传递拷贝文件路径
        /// </summary>
        /// <param name="dicPath"></param>
        /// <param name="fileName"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CopyPDFFile(string dicPath, string fileName)
        {
            // For example, dicPath "D" and fileName "f.pdf" give source D\f.pdf and a copy named
            // D//<new GUID>.pdf in the same directory.
            string absFilePath = System.IO.Path.Combine(dicPath, fileName);

            FileInfo fileInfo = new FileInfo(absFilePath);
            //不存在工作目录自动创建
            if (!System.IO.Directory.Exists(fileInfo.DirectoryName))
            {
                System.IO.Directory.CreateDirectory(fileInfo.DirectoryName);
            }
            FileOpi.CreateDir(fileInfo.DirectoryName + "//", false);
            //copy文件
            string destPath = fileInfo.DirectoryName + "//" + Guid.NewGuid().ToString() + ".pdf";
            // File.Copy throws if the source file is missing. The GUID name keeps the destination
            // from already existing, so the copy does not hit an overwrite error.
            System.IO.File.Copy(absFilePath, destPath);
            return destPath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PreRepair()
        {
            string caType = DetectionContext.Instance.CAType;
            CABase objBase = EPointCA.GetCAInstance(Convert.ToInt32(caType));
            // The repair code is only logged, never checked. Exceptions propagate, and
            // DoCheckAction_Normal catches them.
            int repaireErrorCode = objBase.Repair4D2(1);
            logger.Info("PreRepair4D2Key Signet Code is = " + repaireErrorCode.ToString());
        }

        /// <summary>
        /// 节点修复
        /// </summary>
        /// <param name="ActionName"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ChkMsg RepairAndPackMsg(String ActionName, Object state = null)
        {
            // Unlike CheckAndPackMsg, there is no IsCheckDes_CN filter here, and AutoRepair is
            // called instead of AutoCheck. The result is recorded and sent the same way, with the
            // bool mapped to CHECK_PASSED or CHECK_UNPASSED.
            var chkMsg = CheckEngine.Instance().AutoRepair(logger, ActionName, state);
            KeyValuePair<string, IpcMsg> txMsg = new KeyValuePair<string, IpcMsg>(ActionName, new IpcMsg
            {
                msgHead = DetectionContext.Instance.OperatorCode,
                msgType = ActionName,
                rtnResut = chkMsg.rtnResut ? CheckConst.CHECK_PASSED : CheckConst.CHECK_UNPASSED,
                rtnMsg = chkMsg.rtnMsg,
                rtnExtends = chkMsg.rtnExtends
            });
            ckMap.Add(txMsg.Key, txMsg.Value);
            obj.SendQueueMsg(txMsg);
            return chkMsg;
        }

        /// <summary>
        /// 校验口令
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ChkMsg CheckUserPinMsg(Object state)
        {
            // Also unfiltered. msgHead is set to PIN_ERROR rather than the operator code and no
            // rtnExtends are sent. The result shares the PIN_ERROR key in ckMap with the PIN check
            // in the DoCheckAction flows.
            var chkMsg = CheckEngine.Instance().AutoCheck(logger, ChkName.PIN_ERROR, state);
            KeyValuePair<string, IpcMsg> txMsg = new KeyValuePair<string, IpcMsg>(ChkName.PIN_ERROR, new IpcMsg
            {
                msgHead = ChkName.PIN_ERROR,
                msgType = ChkName.PIN_ERROR,
                rtnResut = chkMsg.rtnResut ? CheckConst.CHECK_PASSED : CheckConst.CHECK_UNPASSED,
                rtnMsg = chkMsg.rtnMsg
            });
            ckMap.Add(txMsg.Key, txMsg.Value);
            obj.SendQueueMsg(txMsg);
            return chkMsg;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ChkMsg CheckAndPackMsg(String ActionName, ChkMsg chkMsg = null, Object state = null, bool isCACheck = true)
        {
            // A rejected item returns the caller's chkMsg unchanged, often null, and nothing is
            // recorded or sent; callers such as the SIGN_DETECT branch rely on that null. Every
            // call in this file uses the default isCACheck of true.
            if (!DetectionContext.IsCheckDes_CN(isCACheck, ActionName))
            {
                return chkMsg;
            }
            // A supplied chkMsg skips CheckEngine, and state is then ignored.
            if (chkMsg == null)
            {
                chkMsg = CheckEngine.Instance().AutoCheck(logger, ActionName, state);

            }
            KeyValuePair<string, IpcMsg> txMsg = new KeyValuePair<string, IpcMsg>(ActionName, new IpcMsg
            {
                msgHead = DetectionContext.Instance.OperatorCode,
                msgType = ActionName,
                rtnResut = chkMsg.rtnResut ? CheckConst.CHECK_PASSED : CheckConst.CHECK_UNPASSED,
                rtnMsg = chkMsg.rtnMsg,
                rtnExtends = chkMsg.rtnExtends
            });
            // Recording comes before sending, so a duplicate item name throws in Add and that
            // item's message never reaches the client.
            ckMap.Add(txMsg.Key, txMsg.Value);
            obj.SendQueueMsg(txMsg);
            return chkMsg;
        }

        /// <summary>
        /// 检测流程  环境修复
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DoEnvironmentRepair()
        {
            logger.Debug("CA服务修复");
            // The three repairs run in this order without the IsCheckDes_CN filter, and END_CHECK
            // follows them.
            RepairAndPackMsg(ChkName.CA_SERVICE_AUTOBOOT, null);
            RepairAndPackMsg(ChkName.CA_DOG_SERVICE_AUTOBOOT, null);
            RepairAndPackMsg(ChkName.PLUGIN_EXIST, null);

            SendEndKeys(obj);
            logger.Debug("主机自主化环境修复完毕");
        }

        /// <summary>
        /// 获取环境检测所有检测项
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetCheckList()
        {
            DataTable dt = CheckEngine.GetCheckList();
            // The sort is applied through DefaultView.ToTable, so the XML lists items in
            // Xh order. The table's own row order is left untouched by a view sort.
            dt.DefaultView.Sort = "Xh";
            // The sort needs an Xh column in the table returned by CheckEngine.GetCheckList.
            dt = dt.DefaultView.ToTable();
            DataSet ds = new DataSet();
            // The table is wrapped in a DataSet because the XML conversion takes a DataSet. The
            // resulting XML travels as rtnMsg of a single GET_CHECK_ITEM message.
            ds.Tables.Add(dt);
            string strXMLMessage = FileOpi.ConvertDataSetToXML(ds);
            obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>(ChkName.GET_CHECK_ITEM, new IpcMsg
            {
                msgHead = DetectionContext.Instance.OperatorCode,
                msgType = ChkName.GET_CHECK_ITEM,
                rtnResut = CheckConst.CHECK_PASSED,
                rtnMsg = strXMLMessage
            }));
        }

        /// <summary>
        /// 检测流程  环境修复  单项
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DoEnvironmentRepair_Single(string checkitem)
        {
            logger.Debug("开始修复…");
            // checkitem is used as given. If that item is already in ckMap, Add throws, and
            // neither the repair message nor END_CHECK is sent.
            RepairAndPackMsg(checkitem, null);
            SendEndKeys(obj);
            logger.Debug("修复完毕…");
        }

        /// <summary>
        /// 获取证书UUID
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckExistMCA()
        {
            try
            {
                int iCertInit = CheckCertificates.CheckMPCAInit();
                // Only a result of 1 from CheckMPCAInit leads to reading the certificate; any
                // other value sends an unpassed reply with empty text.
                if (iCertInit == 1)
                {
                    string strCN = "";
                    string signCertLoginPath = DetectionContext.Instance.MobileCertSign;//登录证书路径
                    string base64String = "";

                    // A missing file still produces a passed reply, with an empty strCN.
                    if (File.Exists(signCertLoginPath))
                    {
                        StreamReader sr = new StreamReader(signCertLoginPath, Encoding.UTF8);
                        base64String = sr.ReadToEnd();
                        sr.Close();
                        // The file's text is turned back into bytes with the system default
                        // encoding, and those bytes are handed to X509Certificate2.
                        byte[] dataPfx0 = Encoding.Default.GetBytes(base64String);
                        X509Certificate2 cert0 = new X509Certificate2(dataPfx0);
                        // strCN receives the certificate's serial number as a hex string, not a
                        // subject name.
                        strCN = cert0.SerialNumber;
                    }
                    //获取证书成功
                    obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>(ChkName.USER_MCA_UUID, new IpcMsg
                    {
                        msgHead = DetectionContext.Instance.OperatorCode,
                        msgType = ChkName.USER_MCA_UUID,
                        rtnResut = CheckConst.CHECK_PASSED,
                        rtnMsg = strCN
                    }));
                }
                else
                {
                    obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>(ChkName.USER_MCA_UUID, new IpcMsg
                    {
                        msgHead = DetectionContext.Instance.OperatorCode,
                        msgType = ChkName.USER_MCA_UUID,
                        rtnResut = CheckConst.CHECK_UNPASSED,
                        rtnMsg = ""
                    }));
                }

            }
            catch (Exception ex)
            {
                logger.Error(ChkName.USER_MCA_UUID + ex.Message + ex.StackTrace);
                // Read or parse failures end in an unpassed USER_MCA_UUID reply carrying the
                // exception text.
                obj.SendQueueMsg(new KeyValuePair<string, IpcMsg>(ChkName.USER_MCA_UUID, new IpcMsg
                {
                    msgHead = DetectionContext.Instance.OperatorCode,
                    msgType = ChkName.USER_MCA_UUID,
                    rtnResut = CheckConst.CHECK_UNPASSED,
                    rtnMsg = ex.Message
                }));
            }
        }

        /// <summary>
        /// 检测流程 MPCA主机检测
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DoCheckAction_MPCA()
        {
            //移动解码插件-CryptoXController
            CheckEngine.Instance();
            // The CryptoX items run first, then the same CA, plugin, engine and file checks as the
            // other flows. There is no PIN check and no PreRepair in this flow.
            CheckAndPackMsg(ChkName.CRYPTOX_INSTALL, null, null);
            CheckAndPackMsg(ChkName.CRYPTOX_REIGSTRY_STATUS, null, null);
            CheckAndPackMsg(ChkName.CRYPTOX_CODEBAS_SET, null, null);
            CheckAndPackMsg(ChkName.CRYPTOX_DECRYPT, null, null);

            logger.Debug("开始检测CA服务是否正常运行");
            CheckAndPackMsg(ChkName.CA_SERVICE_ENABLE, null, null);
            logger.Debug("开始检测CA服务是否自启动");
            CheckAndPackMsg(ChkName.CA_SERVICE_AUTOBOOT, null, null);
            logger.Debug("开始检测签章工具插件是否已安装");
            CheckAndPackMsg(ChkName.PLUGIN_INSTALL, null, null);
            logger.Debug("开始检测CA狗服务是否自启动");
            CheckAndPackMsg(ChkName.CA_DOG_SERVICE_AUTOBOOT, null, null);
            logger.Debug("检测是否有不允许安装的插件");
            CheckAndPackMsg(ChkName.PLUGIN_EXIST, null, null);
            logger.Debug("检测是否有必须安装的引擎");
            CheckAndPackMsg(ChkName.ENGINE_COMPLETE, null, null);
            logger.Debug("检测是否有必须安装的插件");
            CheckAndPackMsg(ChkName.PLUGIN_COMPLETE, null, null);
            logger.Debug("检测是否有不允许安装的引擎");
            CheckAndPackMsg(ChkName.ENGINE_EXIST, null, null);
            logger.Debug("检测tdx和cla文件是否被篡改");
            CheckAndPackMsg(ChkName.CERT_FILE, null, null);

            // The result is computed from ckMap after END_CHECK, exactly as in
            // DoCheckAction_Normal.
            SendEndKeys(obj);
            logger.Info("系统环境检测完毕");

            foreach (KeyValuePair<string, IpcMsg> es in ckMap)
            {
                if (es.Value.IsTrue())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 检测流程  无印率动态口令
        /// checktype true 检测签名和上传印章时检测
        /// state 传递的口令参数
        /// checktype false 登录时检测
        /// </summary>
        /// <param name="m_pin"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DoCheckAction_OpBid(string m_pin = "", string checktype = "")
        {
            // Follows DoCheckAction_Normal, with these differences. PIN_ERROR always runs inside
            // the PIN block, whatever SpecialControls holds. There is no PreRepair, CA_STORE_EXIST
            // check, EpCAClose or pause. Four host checks are added after CA_SIGN_ARITHMETIC.
            CheckEngine.Instance();
            Dictionary<string, string> state = new Dictionary<string, string>();
            logger.Info("开始执行系统环境检测");
            if (checktype == CheckConst.IS_TRUE && m_pin != "")
            {
                state.Add(CheckItems.INPUTUSERPIN, m_pin);
                //判断口令错误次数
                CheckAndPackMsg(ChkName.PIN_ERROR, null, state);

                //检测操作系统
                logger.Info("开始操作系统安全性检测");
                logger.Debug("开始检测OS是否合法");
                CheckAndPackMsg(ChkName.OS_EXIST, null, null);

                //检测CSP环境
                logger.Debug("开始检测CSP环境是否正常");
                CheckAndPackMsg(ChkName.CSP_DETECT, null, null);

                //检测CSP安全模式
                logger.Debug(ChkName.CSP_SECURITY_ENABLE);
                CheckAndPackMsg(ChkName.CSP_SECURITY_ENABLE, null, null);

                //检测OS总体策略是否允许安装ActiveX控件
                logger.Debug("开始检测OS总体策略是否允许安装ActiveX控件");
                CheckAndPackMsg(ChkName.OS_INSTALL_ACTIVE, null, null);

                //C2:检测从一个安全域向另一个安全域复制数据的记录功能是否已使用
                logger.Debug("开始检测从一个安全域向另一个安全域复制数据的记录功能是否已使用");
                CheckAndPackMsg(ChkName.OS_RECORD_USE, null, null);

                //检测华为CSP
                logger.Debug("开始检测华为CSP:CSP_HW_EXIST");
                CheckAndPackMsg(ChkName.CSP_HW_EXIST, null, null);
                logger.Debug("开始检测华为CSP证书");
                CheckAndPackMsg(ChkName.CSP_HW_CERT, null, null);

                logger.Info("操作系统安全性检测结束");

                if (!DetectionContext.Instance.HasSign.Equals(CheckConst.IS_TRUE))//无印章则检测是否存在签名操作
                {
                    logger.Debug("无印章检测是否存在签名操作");
                    // As in DoCheckAction_Normal, a null result means SIGN_DETECT was filtered
                    // out, and the real SIGN_DETECT_NONE check then runs.
                    var signDetect = CheckAndPackMsg(ChkName.SIGN_DETECT, null, state);
                    logger.Debug("签名操作检测完成");
                    if (signDetect == null || signDetect.rtnResut && !signDetect.rtnMsg.Equals(CheckConst.IS_TRUE))
                    {
                        CheckAndPackMsg(ChkName.SIGN_DETECT_NONE, null, state);
                    }
                    else if (signDetect.rtnMsg.Contains("be locked after too many consecutive attempts"))
                    {
                        //口令已锁定则不检测是否存在签名操作
                        CheckAndPackMsg(ChkName.SIGN_DETECT_NONE, null, state);
                    }
                    else
                    {
                        logger.Info("************存在签名操作进行滤过处理***************");
                        // A passing result is supplied directly, so no real SIGN_DETECT_NONE check
                        // runs, though the item is still filtered and recorded.
                        CheckAndPackMsg(ChkName.SIGN_DETECT_NONE, new ChkMsg { rtnResut = true, rtnMsg = "" }, null);
                    }
                }

                //检测印章服务
                logger.Debug("检测印章服务");
                CheckAndPackMsg(ChkName.SIGNET_SERVICE, null, null);
            }

            logger.Debug("开始检测杀毒软件是否已安装");
            CheckAndPackMsg(ChkName.ANTIVIRUSSOFT_INSTALL, null, null);

            logger.Debug("开始检测杀毒软件实时保护是否已关闭");
            CheckAndPackMsg(ChkName.ANTIVIRUSSOFT_REALTIME, null, null);
            logger.Debug("开始检测杀毒软件病毒库是否在有效期");
            CheckAndPackMsg(ChkName.ANTIVIRUSSOFT_LATEST, null, null);

            logger.Info("结束立即环境安全检测");
            CheckAndPackMsg(ChkName.CA_SIGN_ARITHMETIC, null, null);

            //自主主机环境安全检测
            CheckAndPackMsg(ChkName.REMOTECONTROL_INSTALL, null, null);
            CheckAndPackMsg(ChkName.OS_TRIGGLER, null, null);
            CheckAndPackMsg(ChkName.CDROM_INSTALL, null, null);
            CheckAndPackMsg(ChkName.USB_READ, null, null);

            logger.Debug("开始检测CA服务是否正常运行");
            CheckAndPackMsg(ChkName.CA_SERVICE_ENABLE, null, null);
            logger.Debug("开始检测CA服务是否自启动");
            CheckAndPackMsg(ChkName.CA_SERVICE_AUTOBOOT, null, null);
            logger.Debug("开始检测签章工具插件是否已安装");
            CheckAndPackMsg(ChkName.PLUGIN_INSTALL, null, null);
            logger.Debug("开始检测CA狗服务是否自启动");
            CheckAndPackMsg(ChkName.CA_DOG_SERVICE_AUTOBOOT, null, null);
            logger.Debug("检测是否有不允许安装的插件");
            CheckAndPackMsg(ChkName.PLUGIN_EXIST, null, null);
            logger.Debug("检测是否有必须安装的引擎");
            CheckAndPackMsg(ChkName.ENGINE_COMPLETE, null, null);
            logger.Debug("检测是否有必须安装的插件");
            CheckAndPackMsg(ChkName.PLUGIN_COMPLETE, null, null);
            logger.Debug("检测是否有不允许安装的引擎");
            CheckAndPackMsg(ChkName.ENGINE_EXIST, null, null);
            logger.Debug("检测tdx和cla文件是否被篡改");
            CheckAndPackMsg(ChkName.CERT_FILE, null, null);

            CheckAndPackMsg(ChkName.APPDATE_PATH, null, null);

            // END_CHECK follows the last item, APPDATE_PATH. The return value again reflects every
            // entry in ckMap.
            SendEndKeys(obj);

            logger.Info("系统环境检测完毕");

            foreach (KeyValuePair<string, IpcMsg> es in ckMap)
            {
                if (es.Value.IsTrue())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
