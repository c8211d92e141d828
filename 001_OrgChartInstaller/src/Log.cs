namespace OrgChartInstaller {
    using System;

    /// <summary>
    /// The installer's logging interface.
    /// </summary>
    public interface ILog {
        void Info(object message);
        void Info(object message, Exception t);
        void Warn(object message);
        void Warn(object message, Exception t);
        void Error(object message);
        void Error(object message, Exception t);
        void Fatal(object message);
        void Fatal(object message, Exception t);
    }

    /// <summary>
    /// Hands out the installer's log. InstallProcessControl's MessageCollector already writes
    /// InstallerLog.txt, so the log it wraps writes nothing more.
    /// </summary>
    public static class LogManager {
        public static ILog GetLogger() {
            return new NullLog();
        }

        private class NullLog : ILog {
            public void Info(object message) { }
            public void Info(object message, Exception t) { }
            public void Warn(object message) { }
            public void Warn(object message, Exception t) { }
            public void Error(object message) { }
            public void Error(object message, Exception t) { }
            public void Fatal(object message) { }
            public void Fatal(object message, Exception t) { }
        }
    }
}
