// Stand-in for the signing client (the host program): it serves ChannelQueue over IPC at
// ipc://PRODUCT_NAME_EN/ChannelQueue, starts IPCCheckServer.exe (under mono when on Mono) with the
// command it was given, waits for it, and prints every message it received.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using MessageObject;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ChannelServices.RegisterChannel(new IpcServerChannel(DetectionContext.Instance.PRODUCT_NAME_EN), false);
            ChannelQueue queue = new ChannelQueue();
            RemotingServices.Marshal(queue, "ChannelQueue");

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IPCCheckServer.exe");
            string arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
            bool onMono = Type.GetType("Mono.Runtime") != null;
            Process server = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false
            });
            while (!server.WaitForExit(100))
            {
                Print(queue);
            }
            Print(queue);
            return server.ExitCode;
        }

        private static void Print(ChannelQueue queue)
        {
            KeyValuePair<string, IpcMsg> msg;
            while (queue.TryReceiveQueueMsg(out msg))
            {
                IpcMsg m = msg.Value;
                string extends = m.rtnExtends == null ? "" : string.Join("; ", m.rtnExtends.Select(e => e.Key + "=" + e.Value));
                Console.WriteLine("{0} | {1} | {2} | {3} | {4}", msg.Key, m.msgType, m.rtnResut, m.rtnMsg, extends);
            }
        }
    }
}
