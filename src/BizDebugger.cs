using NLog;

namespace SydaTia
{
    /// <summary>
    /// Debug messages to the log (NLog.config), under the name of what writes them.
    /// </summary>
    public class BizDebugger
    {
        public static readonly BizDebugger Instance = new BizDebugger();

        private readonly Logger logger;

        public BizDebugger() : this("SydaTia")
        {
        }

        public BizDebugger(string name)
        {
            logger = LogManager.GetLogger(name);
        }

        public void Debug(string message)
        {
            logger.Debug(message);
        }
    }
}
