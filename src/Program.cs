/*
 * Runs one public method of DoJob, chosen by name from the first command-line argument, and
 * converts the remaining arguments to that method's parameter types by position. Any exception
 * from lookup, conversion or the call is logged, and then SendExceptionKeys is called with
 * dojob.obj. Whatever the outcome, the process is then ended by name and exits with code 0.
 * Exceptions that escape elsewhere are logged and shown in a message box.
 */
using IPCCheckServer.SignCheck;
using log4net;
using MessageObject;
using MessageObject.Helpers;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace IPCCheckServer
{
    class Program
    {
        static ILog loggerMain;
        [MethodImpl(MethodImplOptions.NoInlining)]
        [STAThread]
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            DoJob dojob = new DoJob();
            loggerMain = dojob.logger;
            try
            {
                Type t = dojob.GetType();
                if (args.Length > 0)
                {
                    // A name with no public match gives null, and the next line throws; that
                    // exception is caught and logged below.
                    MethodInfo mi = t.GetMethod(args[0]);
                    ParameterInfo[] pars = mi.GetParameters();
                    // Arguments after the method name fill parameters in order: for "Run a 5", the
                    // array has two slots. Invoke needs this length to match the parameter count.
                    Object[] parsobj = new Object[args.Length - 1];
                    for (int i = 0; i < pars.Length; i++)
                    {
                        Type parstype = pars[i].ParameterType;
                        // Only strings and non-class, non-interface types such as int are
                        // converted ("5" becomes 5); other parameters stay null.
                        if ((parstype.Equals(typeof(string))) || (parstype.IsInterface == false && parstype.IsClass == false))
                            parsobj[i] = Convert.ChangeType(args[i + 1], parstype);
                    }
                    mi.Invoke(dojob, parsobj);
                }
                else
                {
                    loggerMain.Error("没有传个执行业务！");

                }

            }
            catch (Exception ex)
            {
                loggerMain.Error("执行该业务出错！", ex);
                try
                {
                    // A failure while reporting is logged on its own, so completion and exit still
                    // happen.
                    dojob.SendExceptionKeys(dojob.obj);
                }
                catch (Exception ex1)
                {
                    loggerMain.Error("Sendeception出错！", ex1);
                }
            }
            loggerMain.Info("执行完成！");
            MessageObject.Helpers.ProcessState.KillProce("ZTB_Persign_IPCCheckServer");
            System.Environment.Exit(0);

        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string exstr = e.ExceptionObject.ToString();
            loggerMain.Error("未处理的异常:" + exstr);
            MessageBox.Show("发生未知错误，请查看错误日志！");
        }
    }
}
