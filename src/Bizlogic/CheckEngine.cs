/*
 * Finds check classes by reflection and runs their check or repair logic by class name.
 * GetCheckList scans the assembly that defines CheckBase and lists the direct subclasses that
 * carry CheckMethodAttribute and pass DetectionContext.IsCheckDes_CN. AutoCheck and AutoRepair
 * turn a short class name into a type in IPCCheckServer.CheckBizlogic. Each type is built once and
 * kept in a static cache, so later calls reuse the same object. Errors from the lookup or the call
 * are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using IPCCheckServer.CheckBizlogic;
using System.Data;
using MessageObject;
using log4net;
namespace IPCCheckServer.Bizlogic
{
    /// <summary>
    /// 检测引擎类，负责加载检测、修复组件
    /// </summary>
    public class CheckEngine : IDisposable
    {
        /// <summary>
        /// Shared by every caller of the engine; the instance under a key serves both AutoCheck and
        /// AutoRepair, so any state a check keeps carries over between calls.
        /// </summary>
        private static Dictionary<string, ICheck> checkJobCache = new Dictionary<string, ICheck>();
        private static CheckEngine m_CheckEngine = null;

        /// <summary>
        /// 构造检测引擎
        /// </summary>
        private CheckEngine()
        { 
        }

        /// <summary>
        /// 单例构造
        /// </summary>
        public static CheckEngine Instance()
        {
            // Created on first use and returned unchanged afterwards; the constructor is private,
            // so this is the only way to get an engine.
            if(m_CheckEngine == null)
            {
                m_CheckEngine = new CheckEngine();  
            }
            return m_CheckEngine;
        }

        /// <summary>
        /// 获得检测项列表
        /// </summary>
        public static DataTable GetCheckList()
        {
            Type t = typeof(CheckBase);
            Assembly asb = Assembly.GetAssembly(t);
            DataTable dt = new DataTable();
            dt.TableName = "rows";
            dt.Columns.Add("ClassName", typeof(string));
            dt.Columns.Add("GName", typeof(string));
            dt.Columns.Add("Des_CN", typeof(string));
            dt.Columns.Add("Xh", typeof(int));
            foreach (Type tmp in asb.GetTypes())
            {
                // Only direct subclasses count: a class that derives from another CheckBase
                // subclass is skipped.
                if (tmp.BaseType == t)
                {
                    object[] attrs = tmp.GetCustomAttributes(typeof(CheckMethodAttribute), true);
                    if(attrs!=null && attrs.Length>0)
                    {
                        CheckMethodAttribute attr = attrs[0] as CheckMethodAttribute;
                        // The first argument is true unless AreaFlag equals "f"; a row is added
                        // only when IsCheckDes_CN accepts that flag together with the Chinese
                        // description.
                        if(DetectionContext.IsCheckDes_CN(!attr.AreaFlag.Equals("f"),attr.Des_CN))
                        {
                            DataRow dr = dt.NewRow();
                            dr[0] = tmp.FullName;
                            dr[1] = attr.GName;
                            dr[2] = attr.Des_CN;
                            dr[3] = attr.Xh;
                            dt.Rows.Add(dr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// 根据所需的ID检测指定的小项,初始化检测对象
        /// </summary>
        /// <param name="logger">日志对象</param>
        /// <param name="className">类ID</param>
        public ChkMsg AutoCheck(ILog logger,string className,object state=null)
        {
            ChkMsg chg = new ChkMsg();
            // For example, className "Foo" becomes "IPCCheckServer.CheckBizlogic.Foo". If no type
            // matches, Type.GetType returns null and CreateInstance throws, which lands in the
            // catch below.
            string typeName = "IPCCheckServer.CheckBizlogic." + className;
            try
            {
                ICheck check = null;
                if (checkJobCache.ContainsKey(typeName))
                {
                    check = checkJobCache[typeName];
                }
                else
                {
                    check = System.Activator.CreateInstance(Type.GetType(typeName)) as CheckBase;
                    checkJobCache.Add(typeName, check);
                }
                chg = check.Check(state);
            }
            catch (Exception e)
            {
                logger.Error("检测项调用异常：" + className, e);
                // A failed check reports rtnResut false with no message, so callers see it as a
                // failed check.
                ChkMsg errorChkResult = new ChkMsg();
                errorChkResult.rtnResut = false;
                return errorChkResult;
            }
            return chg;
        }

        /// <summary>
        /// 根据所需的ID Repair指定的小项
        /// </summary>
        /// <param name="className">类名</param>
        public ChkMsg AutoRepair(ILog logger,string className,object param = null)
        {
            ChkMsg chg = new ChkMsg();
            string typeName = "IPCCheckServer.CheckBizlogic." + className;
            try
            {
                ICheck check = null;
                if (checkJobCache.ContainsKey(typeName))
                {
                    check = checkJobCache[typeName];
                }
                else
                {
                    check = System.Activator.CreateInstance(Type.GetType(typeName)) as CheckBase;
                    checkJobCache.Add(typeName, check);
                }

                chg = (check as CheckBase).Repair(param);
            }
            catch (Exception e)
            {
                // Unlike AutoCheck, the error path falls through and returns the ChkMsg made at
                // the start, with its default field values.
                logger.Error("检测项调用异常：" + className, e);
            }
            return chg;
        }
     

        /// <summary>
        /// 执行注销操作
        /// </summary>
        public void Dispose()
        {
            // Only the cache is cleared and the singleton stays; later AutoCheck or AutoRepair
            // calls hit the null cache inside their try blocks and take the error path.
            checkJobCache = null;
        }
    }
}
