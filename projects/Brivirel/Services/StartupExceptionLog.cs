using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;

namespace Brivirel.Services
{
    /// <summary>
    /// Diagnostics that never throw: writes startup/unhandled exceptions to a
    /// local log and, behind an env flag, traces first-chance exceptions.
    /// <see cref="Current"/> is set by <see cref="Install"/>.
    /// </summary>
    public sealed partial class StartupExceptionLog : IStartupExceptionLog
    {
        /// <summary>
        /// Number of log files kept per prefix (<c>startup-</c> and <c>trace-</c>
        /// are pruned independently); older files are removed.
        /// </summary>
        public const int MaxFilesToKeep = 50;
        internal const string StartupFilePrefix = "startup-";
        internal const string TraceFilePrefix = "trace-";

        /// <summary>
        /// Logger installed by <see cref="Install"/>; null until then.
        /// </summary>
        public static IStartupExceptionLog? Current { get; private set; }

        private readonly object sync = new();
        private readonly DateTime startedAt;
        private readonly int processId;
        private Exception? lastWritten;
        private bool headerWritten;
        private int exceptionCount;

        /// <summary>Folder receiving the startup and trace logs.</summary>
        public string OutputFolder { get; }

        /// <summary>Full path of the log file for this process.</summary>
        public string LogFilePath { get; }

        /// <summary>Initializes a log targeting the default diagnostics folder.</summary>
        public StartupExceptionLog()
            : this(DefaultOutputFolder, DateTime.Now, GetProcessId())
        {
        }

        /// <param name="outputFolder">Folder that receives the log file.</param>
        /// <param name="startedAt">Timestamp baked into the file name.</param>
        /// <param name="processId">Process identifier baked into the file name.</param>
        internal StartupExceptionLog(string outputFolder, DateTime startedAt, int processId)
        {
            this.startedAt = startedAt;
            this.processId = processId;
            this.OutputFolder = outputFolder;
            this.LogFilePath = Path.Combine(outputFolder, BuildFileName(StartupFilePrefix, startedAt, processId));
        }

        private static string DefaultOutputFolder
        {
            get
            {
                try
                {
                    string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrWhiteSpace(local))
                    {
                        return Path.GetTempPath();
                    }
                    return Path.Combine(local, "Brivirel", "Exceptions");
                }
                catch
                {
                    return Path.GetTempPath();
                }
            }
        }

        /// <summary>
        /// Installs the logging singleton and best-effort wiring. Creates
        /// the log (falling back to a temp-folder log on failure), hooks
        /// <see cref="AppDomain.UnhandledException"/>, prunes old startup and
        /// trace files, and enables the first-chance trace when the env flag is
        /// set. Never throws.
        /// </summary>
        /// <returns>The installed logger; also assigned to <see cref="Current"/>.</returns>
        public static IStartupExceptionLog Install()
        {
            StartupExceptionLog log;
            try
            {
                log = new StartupExceptionLog();
            }
            catch
            {
                // Falls back to the temp folder with process id 0 so that a logger always exists,
                // even if the default path could not be resolved.
                log = new StartupExceptionLog(Path.GetTempPath(), DateTime.Now, 0);
            }

            Current = log;

            try
            {
                // The handler holds this log instance, not Current, so it keeps writing here even
                // if Current is replaced later.
                AppDomain.CurrentDomain.UnhandledException += (_, e) =>
                {
                    if (e.ExceptionObject is Exception ex)
                    {
                        log.Write(ex, "AppDomain.UnhandledException");
                    }
                };
            }
            catch
            {
                // Best effort only.
            }

            try
            {
                // Startup and trace files are pruned separately, so each prefix keeps up to
                // MaxFilesToKeep files.
                PruneOldFiles(log.OutputFolder, "startup-*.log", MaxFilesToKeep);
                PruneOldFiles(log.OutputFolder, "trace-*.log", MaxFilesToKeep);
            }
            catch
            {
                // Best effort only.
            }

            try
            {
                // The trace file name uses the same timestamp and process id as the startup log,
                // so each trace pairs with its startup file.
                string traceFolder = Path.Combine(log.OutputFolder, BuildFileName(TraceFilePrefix, log.startedAt, log.processId));
                StartupExceptionTrace.TryEnable(
                    Environment.GetEnvironmentVariable("BRIVIREL_TRACE_EXCEPTIONS"),
                    traceFolder);
            }
            catch
            {
                // Diagnostics are best-effort.
            }

            return log;
        }

        /// <summary>
        /// Appends the exception chain to the log. Serialized via lock; dedups
        /// a repeated write of the same exception. Never throws.
        /// </summary>
        /// <param name="exception">The exception to record; <c>null</c> no-ops.</param>
        /// <param name="source">Contextual label included in the entry header.</param>
        /// <returns>
        /// The log path when an entry was recorded (or a duplicate was coalesced);
        /// <c>null</c> when <paramref name="exception"/> is null or a write
        /// exception prevented recording.
        /// </returns>
        public string? Write(Exception? exception, string source)
        {
            try
            {
                if (exception is null)
                {
                    return null;
                }

                lock (this.sync)
                {
                    // First-chance recording and UnhandledException can both see
                    // the same exception; keep the log readable when that happens.
                    if (ReferenceEquals(exception, this.lastWritten))
                    {
                        return this.LogFilePath;
                    }

                    StringBuilder sb = new();
                    if (!this.headerWritten)
                    {
                        AppendHeader(sb);
                    }

                    this.exceptionCount++;
                    sb.Append("==== EXCEPTION ").Append(this.exceptionCount)
                        .Append(" | ").Append(DateTime.Now.ToString("HH:mm:ss.fff"))
                        .Append(" | ").Append(source ?? string.Empty)
                        .AppendLine();

                    AppendExceptionChain(sb, exception);

                    sb.Append("==== END EXCEPTION ").Append(this.exceptionCount).AppendLine();
                    sb.AppendLine();

                    // The folder is created on every write so that the file is only made once
                    // there is an exception to record.
                    Directory.CreateDirectory(this.OutputFolder);
                    File.AppendAllText(this.LogFilePath, sb.ToString(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
                    // The header is marked written only after the append succeeds, so a failed
                    // write repeats it next time.
                    this.headerWritten = true;
                    this.lastWritten = exception;
                    return this.LogFilePath;
                }
            }
            catch
            {
                return null;
            }
        }

        // The header names the build and the machine once per log file, before its first entry.
        private void AppendHeader(StringBuilder sb)
        {
            sb.AppendLine("==== Brivirel startup exception log");
            sb.Append("Version: ").AppendLine(SafeGet(() => typeof(StartupExceptionLog).Assembly.GetName().Version?.ToString()));
            sb.Append("Commit: ").AppendLine(SafeGet(ReadCommit));
            sb.Append("Started: ").AppendLine(this.startedAt.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("Process: ").AppendLine(this.processId.ToString());
            sb.Append("OS: ").AppendLine(SafeGet(() => System.Runtime.InteropServices.RuntimeInformation.OSDescription));
            sb.Append("Runtime: ").AppendLine(SafeGet(() => System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription));
            sb.Append("Command line: ").AppendLine(SafeGet(() => Environment.CommandLine));
            sb.AppendLine();
        }

        internal static string BuildFileName(string prefix, DateTime at, int processId)
        {
            return $"{prefix}{at:yyyyMMdd-HHmmss}-{processId}.log";
        }

        internal static void PruneOldFiles(string folder, string searchPattern, int keep)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(folder) || keep < 0 || !Directory.Exists(folder))
                {
                    return;
                }

                string[] files = Directory.GetFiles(folder, searchPattern);
                if (files.Length <= keep)
                {
                    return;
                }

                // Sorting names in descending ordinal order puts the newest first, since names
                // embed yyyyMMdd-HHmmss; files from the same second are ordered by process id as
                // text.
                Array.Sort(files, (left, right) => StringComparer.Ordinal.Compare(
                    Path.GetFileName(right),
                    Path.GetFileName(left)));
                for (int i = keep; i < files.Length; i++)
                {
                    try
                    {
                        File.Delete(files[i]);
                    }
                    catch
                    {
                        // The locked file will be retried by the next prune pass.
                    }
                }
            }
            catch
            {
                // Best effort only.
            }
        }

        internal static void AppendExceptionChain(StringBuilder sb, Exception exception)
        {
            int depth = 0;
            for (Exception? current = exception; current is not null; current = current.InnerException)
            {
                sb.Append('[').Append(depth).Append("] ")
                    .Append(current.GetType().FullName).Append(": ").AppendLine(current.Message);
                if (string.IsNullOrWhiteSpace(current.StackTrace))
                {
                    sb.AppendLine("   (no stack trace)");
                }
                else
                {
                    sb.AppendLine(current.StackTrace);
                }

                depth++;
            }
        }

        // Returns the part of the assembly informational version after '+',
        // or null when there is none.
        private static string? ReadCommit()
        {
            string? informational = typeof(StartupExceptionLog).Assembly
                .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (string.IsNullOrWhiteSpace(informational))
            {
                return null;
            }

            int plus = informational.IndexOf('+');
            // A '+' at the very end leaves nothing after it, so null is returned.
            if (plus < 0 || plus >= informational.Length - 1)
            {
                return null;
            }

            return informational.Substring(plus + 1);
        }

        private static string SafeGet(Func<string?> read)
        {
            try
            {
                string? value = read();
                return string.IsNullOrWhiteSpace(value) ? "unavailable" : value;
            }
            catch
            {
                return "unavailable";
            }
        }

        private static int GetProcessId()
        {
            try
            {
                return Environment.ProcessId;
            }
            catch
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Opt-in tracing of the process-wide first-chance exception stream to a
    /// file. Enabled when the env value is <c>1</c>
    /// (<c>BRIVIREL_TRACE_EXCEPTIONS=1</c>). Re-entrant calls on the same thread
    /// are ignored, and tracing never throws.
    /// </summary>
    internal static class StartupExceptionTrace
    {
        /// <summary>
        /// Per-thread flag: an exception thrown while writing a trace raises FirstChanceException
        /// again on the same thread, and this stops the recursion.
        /// </summary>
        [ThreadStatic]
        private static bool inHandler;
        private static EventHandler<FirstChanceExceptionEventArgs>? handler;
        private static int traceCount;

        internal static bool IsRequested(string? envValue)
        {
            return string.Equals(envValue?.Trim(), "1", StringComparison.Ordinal);
        }

        /// <returns>true if the handler was attached.</returns>
        internal static bool TryEnable(string? envValue, string traceFilePath)
        {
            try
            {
                if (!IsRequested(envValue) || string.IsNullOrWhiteSpace(traceFilePath))
                {
                    return false;
                }

                // Detaches any earlier handler first, so repeated enabling never attaches two.
                Disable();
                traceCount = 0;
                handler = (_, e) => WriteTrace(traceFilePath, e.Exception);
                AppendText(traceFilePath, "==== Brivirel first-chance trace | "
                    + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n");
                AppDomain.CurrentDomain.FirstChanceException += handler;
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal static void Disable()
        {
            try
            {
                if (handler != null)
                {
                    AppDomain.CurrentDomain.FirstChanceException -= handler;
                    handler = null;
                }
            }
            catch
            {
                // Disabling is best-effort too.
            }
        }

        internal static void WriteTrace(string traceFilePath, Exception? exception)
        {
            if (inHandler || exception == null)
            {
                return;
            }

            try
            {
                inHandler = true;
                System.Text.StringBuilder sb = new();
                // The counter is shared across threads without a lock, so numbers from concurrent
                // threads can repeat.
                sb.Append("==== FIRST CHANCE ").Append(++traceCount).Append(" | ")
                    .AppendLine(DateTime.Now.ToString("HH:mm:ss.fff"));
                StartupExceptionLog.AppendExceptionChain(sb, exception);
                sb.AppendLine();
                AppendText(traceFilePath, sb.ToString());
            }
            catch
            {
                // Tracing must never disturb the app.
            }
            finally
            {
                inHandler = false;
            }
        }

        private static void AppendText(string path, string text)
        {
            try
            {
                string? dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrWhiteSpace(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                File.AppendAllText(path, text, new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
            }
            catch
            {
                // Diagnostics only.
            }
        }
    }
}
