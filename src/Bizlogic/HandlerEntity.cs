/*
 * Defines a delegate shape: any object in, a ChkMsg result out.
 */
using IPCCheckServer.CheckBizlogic;
using System;

namespace IPCCheckServer.Bizlogic
{
    public delegate ChkMsg DoHandler(Object obj);
}
