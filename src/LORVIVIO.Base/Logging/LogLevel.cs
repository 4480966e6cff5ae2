using System.ComponentModel;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Level of a log message.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// The member order sets the order of the level counts. Members marked Browsable(false)
        /// have no count entry of their own.
        /// </summary>
        Info,
        Warning,
        /// <summary>
        /// Counted with <see cref="ToolError"/>.
        /// </summary>
        [Browsable(false)]
        Error,
        ToolError,
        ToolException,
        ProfileStart,
        /// <summary>
        /// Counted with <see cref="ProfileStart"/>.
        /// </summary>
        [Browsable(false)]
        ProfileEnd
    }
} // LORVIVIO.Base.Logging namespace
