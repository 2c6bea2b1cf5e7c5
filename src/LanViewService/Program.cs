/*
 * Hooks assembly resolution so RestSharp loads from an embedded resource. It then loops forever,
 * refreshing a TopProcessWorker and printing each item's ID, name, display CPU percent and memory
 * in K.
 */
using System;
using System.Reflection;
using ProcessEngine;


namespace LanViewService
{
    class Program
    {
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveRestSharp;

            TopProcessWorker worker = new TopProcessWorker();
            // There is no exit condition, so the loop runs until the process is stopped.
            while (true)
            {
                worker.Refresh();
                foreach (TopProcessItem item in worker.Items)
                    Console.WriteLine("{0} {1} {2}% {3}K", item.ProcessID, item.Name, item.CpuUsageForBind, item.MemoryConsumption);
                Console.WriteLine();
            }
        }

        // RestSharp is carried as a resource, so it is loaded from there when asked for.
        internal static Assembly ResolveRestSharp(object sender, ResolveEventArgs args)
        {
            // Only the simple name is compared, so any requested version matches.
            if (new AssemblyName(args.Name).Name == "RestSharp")
                return Assembly.Load(Properties.Resources.RestSharp);
            return null;
        }
    }
}
