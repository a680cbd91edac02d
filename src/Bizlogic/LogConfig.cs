using System.Text;
using log4net.Core;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;
using log4net;

namespace IPCCheckServer.Bizlogic
{
    /// <summary>
    /// 日志配置类
    /// </summary>
    public class LogConfig
    {
        /// <summary>
        /// 初始化log4net参数
        /// </summary>
        /// <param name="level">记录信息级别如Debug</param>
        /// <param name="appenderName">日志组件、日志目录,同时作为appender名称，“记录1”、“记录2”等</param>
        public static void InitLog4netCfg(Level level, string appenderName)
        {   
            // Each appender name gets its own repository; CreateRepository throws if the same name
            // is used twice.
            Hierarchy hierarchy = (Hierarchy)LogManager.CreateRepository("ipccheckserverlog:" + appenderName);
            RollingFileAppender appender = new RollingFileAppender();//日志记录对象
            appender.Name = "over" + appenderName;//设置一个appender名称
            appender.AppendToFile = true;//追加写入文件
            appender.File = string.Format(@"logs\logfile.{0}.log", appenderName);//存储文件目录
            appender.ImmediateFlush = true;
            appender.MaxSizeRollBackups = 90; //备份文件的个数
            // With this false, the active file name is File plus the date pattern, so the current
            // day's file is never renamed.
            appender.StaticLogFileName = false;//指定当前记录的文件不需要转换为备份文件.log.1

            // The quoted file name is written literally; "\\/" gives a folder separator, so each
            // day's log goes into its own folder, File followed by the date (for example
            // logfile.IPCCheckServer.log.log20240105), under logs.
            appender.DatePattern = "yyyyMMdd\\/'yepointlog.txt'";
            appender.RollingStyle = RollingFileAppender.RollingMode.Date;//回滚模式 - 按Date:每个文件进行分割日志
            //PatternLayout 的作用就是通过一定格式显示日志：
            PatternLayout patternLayout = new PatternLayout();
            //布局方式，日期 [线程] 运行级别  日志对象名称 - 日志内容
            patternLayout.ConversionPattern = "%date{HH:mm:ss} [%thread] %-5level %logger- %message%newline";//指定布局模式
            patternLayout.ActivateOptions();
            appender.Layout = patternLayout;//设置布局模式
            appender.Encoding = Encoding.UTF8;//将日志记录编码设置为Utf8
            appender.ActivateOptions();//激活设置的参数
            
            hierarchy.Root.Level = level;//设置Root日志级别
            hierarchy.Root.AddAppender(appender);
            hierarchy.Configured = true;
            
            // Also attaches the same appender to the default repository, so its loggers write to
            // this file too.
            log4net.Config.BasicConfigurator.Configure(appender);//配置参数 
        }
    }
}
