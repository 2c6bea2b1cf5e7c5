/*
 * Runs TopProcessWorker against live processes and checks how TopProcessItem rounds CPU usage for
 * display.
 */
using System;
using System.Diagnostics;
using ProcessEngine;
using Xunit;


namespace LanViewService.Tests
{
    public class TopProcessWorkerTests
    {
        [Fact]
        public void RefreshTracksProcessesTheirCpuAndMemoryAndPausesForTheInterval()
        {
            TopProcessWorker worker = new TopProcessWorker(3000);
            // A sleeping child gives a known idle process for the first refresh.
            Process child = Process.Start("sleep", "30");

            Stopwatch watch = Stopwatch.StartNew();
            worker.Refresh();
            // With a 3000 ms interval, Refresh takes at least that long.
            Assert.True(watch.ElapsedMilliseconds >= 3000);

            TopProcessItem childItem = worker.Items.Find(it => it.ProcessID == child.Id);
            Assert.NotNull(childItem);
            Assert.Equal("sleep", childItem.Name);
            Assert.Equal(0, childItem.CpuUsagePercent);

            watch.Restart();
            // Busy-waits half a second so this process uses CPU before the next refresh measures
            // it.
            while (watch.ElapsedMilliseconds < 500)
            {
            }
            child.Kill();
            child.WaitForExit();
            worker.Refresh();

            // A killed process must leave Items after the next Refresh.
            Assert.DoesNotContain(worker.Items, it => it.ProcessID == child.Id);
            TopProcessItem own = worker.Items.Find(it => it.ProcessID == Environment.ProcessId);
            Assert.True(own.CpuUsagePercent > 0);
            Assert.NotEmpty(own.MemoryConsumption);
        }

        [Fact]
        public void CpuUsageForBindRoundsAndShowsZeroAsOne()
        {
            Assert.Equal("13", new TopProcessItem { CpuUsagePercent = 12.6 }.CpuUsageForBind);
            // 0.4 would round to 0, yet the shown value is "1".
            Assert.Equal("1", new TopProcessItem { CpuUsagePercent = 0.4 }.CpuUsageForBind);
        }
    }
}
