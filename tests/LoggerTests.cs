namespace AdvancedAuditDbSetup.Tests;

/// <summary>
/// Logs from a worker thread while the window's thread logs too.
/// </summary>
public class LoggerTests
{
    /// <summary>
    /// A worker's Log or Clear, waiting for the window's thread, lets that thread log meanwhile.
    /// </summary>
    [Fact]
    public void WorkerLogOrClear_WhileWindowThreadLogs_DoesNotDeadlock()
    {
        foreach (var workerJob in new Action<Logger>[] { logger => logger.Log("from worker"), logger => logger.Clear() })
        {
            var text = "";
            var windowThread = new Thread(() =>
            {
                using var textBox = new RichTextBox();
                textBox.CreateControl();
                var logger = new Logger(textBox);
                var worker = new Thread(() => workerJob(logger));
                worker.Start();
                SpinWait.SpinUntil(() => worker.ThreadState == ThreadState.WaitSleepJoin);
                logger.Log("from window");
                while (worker.IsAlive)
                {
                    Application.DoEvents();
                }

                text = logger.GetLogContent();
            }) { IsBackground = true };
            windowThread.SetApartmentState(ApartmentState.STA);
            windowThread.Start();

            Assert.True(windowThread.Join(TimeSpan.FromSeconds(10)), "The logger deadlocked.");
            Assert.Contains("from window", text);
        }
    }
}
