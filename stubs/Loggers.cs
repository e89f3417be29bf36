// Stand-in for the logging libraries: CrestronSink (the central Serilog sink), the InterfaceHelpers
// ILog contract and the Kafka client's ILogger. The sink here writes to the console.
using Serilog;
using Serilog.Core;

namespace CrestronSink
{
    public static class GenerateLogger
    {
        public static Logger NewLogger(string name, string seqUrl, string processorId)
        {
            return new LoggerConfiguration()
                .Enrich.WithProperty("Name", name)
                .Enrich.WithProperty("ProcessorId", processorId)
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Name}: {Message:lj}{NewLine}{Exception}")
                .CreateLogger();
        }
    }
}

namespace InterfaceHelpers
{
    public interface ILog
    {
    }
}

namespace Kafka.Public
{
    public interface ILogger
    {
    }
}
