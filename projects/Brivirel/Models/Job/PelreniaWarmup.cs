/*
 * Runs a bundled sample job once in the background so Pelrenia's code is exercised before a user
 * run. `Start` launches at most one low-priority background thread per process by atomically
 * swapping a static flag. `Run` waits, copies the sample folder into application data, and
 * executes mode 'W' twice on its own `Interpreter` instance. It then reads chart data and ignores
 * any failure.
 */
using System;
using System.IO;
using System.Threading;
using Pelrenia.Interpreter;
using Brivirel.Models.Basic;

namespace Brivirel.Models.Job;

/// <summary>Background JIT warm-up for Pelrenia (does not touch GUI state).</summary>
public static class PelreniaWarmup
{
    static int started;

    public static void Start()
    {
        // `Exchange` returns the old value: the first caller sees 0 and proceeds, and every later
        // caller sees 1 and returns.
        if (Interlocked.Exchange(ref started, 1) != 0)
            return;

        // A background thread does not keep the process alive at exit.
        var thread = new Thread(Run)
        {
            IsBackground = true,
            Priority = ThreadPriority.Lowest,
            Name = "PelreniaWarmup",
        };
        thread.Start();
    }

    static void Run()
    {
        try
        {
            // Delays the work by two seconds after start.
            Thread.Sleep(2000);
            string sampleDir = Path.Combine(AppContext.BaseDirectory, "Test");
            // Without the sample input, warm-up is skipped silently.
            if (!File.Exists(Path.Combine(sampleDir, "test.sin")))
                return;

            string workDir = Path.Combine(BrivirelStatic.FolderApplicationData, "warmup", "Test");
            Directory.CreateDirectory(workDir);
            // Copies so the runs write into the application-data folder rather than the install
            // folder. Overwrite replaces files from a previous warm-up.
            foreach (string file in Directory.GetFiles(sampleDir))
                File.Copy(file, Path.Combine(workDir, Path.GetFileName(file)), overwrite: true);

            string sinText = File.ReadAllText(Path.Combine(workDir, "test.sin"));
            var interpreter = new Interpreter();
            interpreter.Initialize();
            interpreter.SetWorkFolder(workDir, "warmup");
            for (int i = 0; i < 2; i++)
                interpreter.ExecuteTaskAsync('W', sinText).GetAwaiter().GetResult();
            try
            {
                interpreter.GetChartData();
            }
            catch
            {
                // Optional; ignore if chart data is unavailable after a warm-up run.
            }
        }
        catch (Exception)
        {
            // Warm-up is best-effort.
        }
    }
}
