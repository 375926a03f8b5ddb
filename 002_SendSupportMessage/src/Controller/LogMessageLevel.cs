/*
 * Three severity levels whose underlying values run Info = 0, Warning = 1, Error = 2.
 */
namespace SendSupportMessage.Controller
{
    public enum LogMessageLevel
    {
        Info,
        Warning,
        Error
    }
}
