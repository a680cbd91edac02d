using System.Collections.Generic;

namespace IPCCheckServer.CheckBizlogic
{
    /// <summary>
    /// Plain result holder with a boolean outcome and a text message.
    /// </summary>
    public class CheckObj
    {
        bool _Result;
        /// <summary>
        /// 检查结果
        /// </summary>
        public bool Result
        {
            get { return _Result; }
            set { _Result = value; }
        }
        string _ResultInfo;
        /// <summary>
        /// 结果信息
        /// </summary>
        public string ResultInfo
        {
            get { return _ResultInfo; }
            set { _ResultInfo = value; }
        }
    }
    /// <summary>
    /// Result returned by every check; rtnExtends is left null when no detail is added.
    /// </summary>
    public class ChkMsg
    {
        /// <summary>
        /// 消息头
        /// </summary>
        public string msgHead;
        /// <summary>
        /// 消息类型
        /// </summary>
        public string msgType;
        /// <summary>
        /// 返回的结果
        /// </summary>
        public bool rtnResut;
        /// <summary>
        /// 返回给客户信息
        /// </summary>
        public string rtnMsg;
        /// <summary>
        /// 扩展返回Key Value
        /// </summary>
        public Dictionary<string, string> rtnExtends;
    }
}
