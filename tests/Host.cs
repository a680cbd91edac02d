using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using MessageObject;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPCCheckServer.Tests
{
    /// <summary>
    /// Plays the signing client: serves ChannelQueue over IPC in this process, as the host does,
    /// and holds the one DoJob a process may have (it connects to that queue when created).
    /// </summary>
    public static class Host
    {
        public static readonly ChannelQueue Queue = new ChannelQueue();
        public static readonly DoJob Job;
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        static Host()
        {
            ChannelServices.RegisterChannel(new IpcServerChannel("host", DetectionContext.Instance.PRODUCT_NAME_EN), false);
            RemotingServices.Marshal(Queue, "ChannelQueue");
            Job = new DoJob();
        }

        public static List<IpcMsg> Received()
        {
            List<IpcMsg> msgs = new List<IpcMsg>();
            KeyValuePair<string, IpcMsg> msg;
            while (Queue.TryReceiveQueueMsg(out msg))
            {
                msgs.Add(msg.Value);
            }
            return msgs;
        }

        /// <summary>Runs one job on the DoJob, with the results of earlier jobs forgotten, and returns what it sent.</summary>
        public static List<IpcMsg> Run(Action<DoJob> job)
        {
            Received();
            Job.ckMap.Clear();
            job(Job);
            return Received();
        }

        /// <summary>Starts IPCCheckServer.exe with a command, as the host does, and returns what it sent.</summary>
        public static List<IpcMsg> RunProgram(string arguments)
        {
            Received();
            string exe = Path.Combine(Dir, "IPCCheckServer.exe");
            bool onMono = Type.GetType("Mono.Runtime") != null;
            Process program = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, onMono ? exe + " " + arguments : arguments)
            {
                UseShellExecute = false
            });
            Assert.True(program.WaitForExit(60000), "the program did not exit");
            return Received();
        }

        /// <summary>Runs one check by its name through the engine, as the passes do.</summary>
        public static CheckBizlogic.ChkMsg Check(string name, object state = null)
        {
            return Bizlogic.CheckEngine.Instance().AutoCheck(Job.logger, name, state);
        }
    }
}
