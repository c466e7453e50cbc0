/*
 * A singleton, made on first use, that holds one log4net logger named after LogSrv and shared by
 * all callers.
 */
using log4net;

namespace EVREDOR.COM.PL.Services
{
    public class LogSrv
    {
        private static LogSrv _instance;
        public static LogSrv Instance => _instance ??= new LogSrv();

        public ILog Log { get; } = LogManager.GetLogger(typeof(LogSrv));
    }
}
