/*
 * Adapts one Serilog logger to the ILog and Kafka.Public.ILogger interfaces, and LoadBase hands
 * one to each Intersystem. The logger is created from the given name and the program's shared log
 * settings. Message-and-exception overloads reorder their arguments to Serilog's exception-first
 * form, and the exception-first and LogX overloads forward to those.
 */
using System;
using InterfaceHelpers;
using Serilog.Core;

namespace ElsaRen;

public class SeriLogBridge : ILog, Kafka.Public.ILogger
{
    private Logger Log { get; set; }
    public SeriLogBridge(string logName)
    {
        this.Log = CrestronSink.GenerateLogger.NewLogger(logName, Helpers.ProgramHelpers.SeqUrl, Helpers.ProgramHelpers.ProcessorId);
    }

    public void Debug(string messageObject)
    {
        // The text is passed as a Serilog message template, so brace-enclosed parts are read as
        // placeholders rather than printed as is.
        this.Log.Debug(messageObject);
    }

    public void Error(string messageObject)
    {
        this.Log.Error(messageObject);
    }

    public void Information(string messageObject)
    {
        this.Log.Information(messageObject);
    }

    public void Fatal(string messageObject)
    {
        this.Log.Fatal(messageObject);
    }

    public void Warning(string messageObject)
    {
        this.Log.Warning(messageObject);
    }

    public void Debug(string messageObject, Exception exception)
    {
        this.Log.Debug(exception, messageObject);
    }

    public void Error(string messageObject, Exception exception)
    {
        this.Log.Error(exception, messageObject);
    }

    public void Information(string messageObject, Exception exception)
    {
        this.Log.Information(exception, messageObject);
    }

    public void Fatal(string messageObject, Exception exception)
    {
        this.Log.Fatal(exception, messageObject);
    }

    public void Warning(string messageObject, Exception exception)
    {
        this.Log.Warning(exception, messageObject);
    }

    /// <summary>
    /// The exception-first overloads swap their arguments back and call the message-first ones,
    /// which reach the same logger.
    /// </summary>
    public void Debug(Exception exception, string messageObject)
    {
        this.Debug(messageObject, exception);
    }

    public void Error(Exception exception, string messageObject)
    {
        this.Error(messageObject, exception);
    }

    public void Information(Exception exception, string messageObject)
    {
        this.Information(messageObject, exception);
    }

    public void Fatal(Exception exception, string messageObject)
    {
        this.Fatal(messageObject, exception);
    }

    public void Warning(Exception exception, string messageObject)
    {
        this.Warning(messageObject, exception);
    }

    /// <summary>
    /// The LogX methods forward to the single-argument level methods of the same severity.
    /// </summary>
    public void LogInformation(string message)
    {
        this.Information(message);
    }

    public void LogWarning(string message)
    {
        this.Warning(message);
    }

    public void LogError(string message)
    {
        this.Error(message);
    }

    public void LogDebug(string message)
    {
        this.Debug(message);
    }
}
