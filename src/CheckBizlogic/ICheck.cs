/*
 * Defines a check contract mapping any object to a ChkMsg, plus grouping enum values.
 */
using System;

namespace IPCCheckServer.CheckBizlogic
{
    interface ICheck
    {
        ChkMsg Check(Object obj);
    }

    public enum CheckGroup
    {
        a建议修复项 = 0,
        b证书检测,
        e控件检测,
        f手机证书检测,
        g开标大厅配置检测,
        h系统检测, 
    }
}
