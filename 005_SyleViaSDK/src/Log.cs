/*
 * Static logging front end that forwards errors, warnings, info lines and message boxes to the
 * single Receiver set by the host. With no Receiver, every call does nothing and MessageBox
 * returns MsgClickedBtn.Unknown without showing anything.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace SyleVia.SDK
{
  #region Logging
  public static class Log
  {
    public static IPostprocessingLogReceiver Receiver { get; set; }

    /// <summary>
    /// Logged as an error, with the exception message and stack trace joined by ". ".
    /// </summary>
    public static void Exception( Exception e )
    {
      if ( Receiver != null )
        Receiver.AddMessage( LogMessageType.Error, e.Message + ". " + e.StackTrace );
    }

    public static void Error( string Msg )
    {
      if ( Receiver != null )
        Receiver.AddMessage( LogMessageType.Error, Msg );
    }

    public static void Warning( string Msg )
    {
      if ( Receiver != null )
        Receiver.AddMessage( LogMessageType.Warning, Msg );
    }

    public static void Info( string Msg )
    {
      if ( Receiver != null )
        Receiver.AddMessage( LogMessageType.Info, Msg );
    }

    #region Message boxes
    /// <summary>
    /// Defaults to a warning box with a single Ok button, the first button being the default.
    /// </summary>
    public static MsgClickedBtn MessageBox( string message, string caption )
    {
      return MessageBox( message, caption, MsgType.Warning, MsgBtnSet.Ok, MsgDefBtn.Button1 );
    }

    public static MsgClickedBtn MessageBox( string message, string caption, MsgType messageType )
    {
      return MessageBox( message, caption, messageType, MsgBtnSet.Ok, MsgDefBtn.Button1 );
    }

    /// <summary>
    /// Writes the question to the log before showing the box and the clicked button after it, so
    /// the log holds both sides of the dialog.
    /// </summary>
    public static MsgClickedBtn MessageBox( string message, string caption, MsgType messageType, MsgBtnSet buttons, MsgDefBtn defaultButton )
    {
      if ( Receiver != null )
      {
        Receiver.AddMessage( LogMessageType.Info, caption + Environment.NewLine + message );
        MsgClickedBtn ret = Receiver.MessageBox( message, caption, messageType, buttons, defaultButton );
        Receiver.AddMessage( LogMessageType.Info, "Answer: " + ret.ToString() );
        return ret;
      }
      return MsgClickedBtn.Unknown;
    }
    #endregion
  }
  #endregion
}
