/*
 * Samples every running process on each Refresh call and keeps one record per process ID with its
 * CPU share and working-set memory. Records are matched to processes by ID and created the first
 * time an ID appears. Records whose process was not seen in the latest pass are dropped. CPU usage
 * comes from the growth of total processor time between two consecutive Refresh calls, so a new
 * record gets no percentage until its second sample.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;


namespace ProcessEngine
{
    [Serializable]
    public class TopProcessItem
    {
        string name;
        long processID;
        bool itemProcessExists;
        double cpuUsagePercent;
        /// <summary>
        /// Cumulative processor time in milliseconds at the current and previous sample, and the
        /// difference between them.
        /// </summary>
        double cpuLoadTotalCurrent;
        double cpuLoadTotalLast;
        double cpuLoadPeriod;
        DateTime loadTimeCurrent;
        DateTime loadTimeLast;
        double periodMiliseconds;
        string memoryConsumption;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public long ProcessID
        {
            get { return processID; }
            set { processID = value; }
        }
        public bool ItemProcessExists { get { return itemProcessExists; } set { itemProcessExists = value; } }
        public double CpuUsagePercent
        {
            get { return cpuUsagePercent; }
            set { cpuUsagePercent = value; }
        }
        public string CpuUsageForBind
        {
            get
            {
                // Rounds to a whole percent and shows zero as 1, so the bound text is never "0".
                double dres = Math.Round(CpuUsagePercent);
                if (dres == 0)
                    dres = 1;
                return dres.ToString();
            }
        }

        public double CpuLoadTotalCurrent
        {
            get { return cpuLoadTotalCurrent; }
            set { cpuLoadTotalCurrent = value; }
        }

        public double CpuLoadTotalLast
        {
            get { return cpuLoadTotalLast; }
            set { cpuLoadTotalLast = value; }
        }

        public double CpuLoadPeriod
        {
            get { return cpuLoadPeriod; }
            set { cpuLoadPeriod = value; }
        }

        public DateTime LoadTimeCurrent
        {
            get { return loadTimeCurrent; }
            set { loadTimeCurrent = value; }
        }

        public DateTime LoadTimeLast
        {
            get { return loadTimeLast; }
            set { loadTimeLast = value; }
        }

        public double PeriodMiliseconds
        {
            get { return periodMiliseconds; }
            set { periodMiliseconds = value; }
        }

        public string MemoryConsumption
        {
            get { return memoryConsumption; }
            set { memoryConsumption = value; }
        }

    }

    public class TopProcessWorker
    {
        /// <summary>
        /// Milliseconds that Refresh blocks the caller after each pass; the parameterless
        /// constructor sets 2000.
        /// </summary>
        int processCheckInterval;
        private List<TopProcessItem> items;

        public List<TopProcessItem> Items
        {
          get { return items; }
          private set { items = value; }
        }
        
        public TopProcessWorker()
        {
            processCheckInterval = 2000;
            Items = new List<TopProcessItem>();
        }

        public TopProcessWorker(int pcInterval)
        {
            processCheckInterval = pcInterval;
            Items = new List<TopProcessItem>();
        }

        public void Refresh()
        {
            // Clears every flag so that only records matched in this pass survive the RemoveAll at
            // the end.
            foreach (TopProcessItem i in Items)
                i.ItemProcessExists = false;

            Process[] prs = Process.GetProcesses();
            TopProcessItem tp;
            foreach (Process prc in prs)
            {
                // Any exception for a process is swallowed; if it is thrown before the flag is
                // set, that record is removed at the end of the pass.
                try
                {
                    // Linear lookup by ID; if an ID is reused by a new process, the old record and
                    // its name are kept.
                    tp = Items.Find(it => it.ProcessID == prc.Id);

                    if (tp == null)
                    {
                        tp = new TopProcessItem();
                        Items.Add(tp);
                        tp.Name = prc.ProcessName;
                        tp.ProcessID = prc.Id;
                        // A zero last total marks the record as not yet sampled, so the percentage
                        // step below is skipped.
                        tp.CpuLoadTotalLast = 0;
                        tp.LoadTimeLast = DateTime.Now;
                    }

                    double clt = prc.TotalProcessorTime.TotalMilliseconds;
                    tp.LoadTimeCurrent = DateTime.Now;
                    tp.PeriodMiliseconds = 0;
                    tp.CpuLoadTotalCurrent = clt;

                    // A process whose previous total processor time was exactly zero also gets no
                    // new percentage on this pass.
                    if (tp.CpuLoadTotalLast != 0)
                    {
                        tp.PeriodMiliseconds = tp.LoadTimeCurrent.Subtract(tp.LoadTimeLast).TotalMilliseconds;
                        if (tp.PeriodMiliseconds > 0)
                        {
                            tp.CpuLoadPeriod = clt - tp.CpuLoadTotalLast;
                            // For example, 500 ms of processor time over 1000 ms elapsed on 4
                            // processors gives 500 / 1000 * 100 / 4 = 12.5 percent.
                            tp.CpuUsagePercent = (((tp.CpuLoadPeriod / tp.PeriodMiliseconds) * 100) / Environment.ProcessorCount);
                        }

                    }
                    // Working set in KiB with group separators; 52,428,800 bytes becomes "51,200".
                    tp.MemoryConsumption = (prc.WorkingSet64 / 1024).ToString("#,###");
                    tp.ItemProcessExists = true;
                    // The current sample becomes the baseline for the next Refresh.
                    tp.CpuLoadTotalLast = clt;
                    tp.LoadTimeLast = tp.LoadTimeCurrent;
                }
                catch
                {
                }
            }

            Items.RemoveAll(it =>(it.ItemProcessExists == false));

            // Pauses the calling thread for the configured check interval after each pass.
            Thread.Sleep(processCheckInterval);

        }

    }
}
