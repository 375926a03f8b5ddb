global using LogMessageLevel = SendSupportMessage.Controller.LogMessageLevel;

namespace ValvoNia.Controller.Log
{
    /// <summary>
    /// The uploader logs through SendSupportMessage's logger (002_SendSupportMessage/src/Controller/Logger.cs,
    /// compiled into this program as a linked file), so both programs keep one copy of it.
    /// </summary>
    internal class Logger : SendSupportMessage.Controller.Logger
    {
    }
}
