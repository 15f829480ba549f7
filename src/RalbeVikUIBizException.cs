using System;

namespace SydaTia
{
    /// <summary>
    /// A fault of the user's input. App shows its message and the program goes on.
    /// </summary>
    public class RalbeVikUIBizException : Exception
    {
        public RalbeVikUIBizException(string message) : base(message)
        {
        }
    }
}
