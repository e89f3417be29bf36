/*
 * Registers administrator-level commands with the Crestron console and keeps a list of those the
 * console accepted, so the built-in "--" command can print each one's name, description and
 * example. The static constructor sets up the logger and the list and adds "--" before any caller
 * can register a command. AddConsoleCommand wraps the caller's callback so that the raw parameter
 * text is split into arguments before the callback runs. It logs and returns false when the
 * console rejects the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Crestron.SimplSharp;

namespace ElsaRen.Helpers.ConsoleCommands
{
    public static class ConsoleCommandHelper
    {
        private static Serilog.Core.Logger Log { get; set; }

        static ConsoleCommandHelper()
        {
            Log = CrestronSink.GenerateLogger.NewLogger("ConsoleCommandHelper", ProgramHelpers.SeqUrl, ProgramHelpers.ProcessorId);
            Commands = new List<ConsoleCommandData>();
            // Registered once from the static constructor, so "--" exists before any other command
            // is added; where registration throws, AddConsoleCommand answers false as it does there.
            try
            {
                CrestronConsole.AddNewConsoleCommand(HelpAll, "--", "Print all programmer commands", ConsoleAccessLevelEnum.AccessAdministrator);
            }
            catch (Exception ex)
            {
                Log.Information(ex, "Unable to Add Console Command --, is this a Simpl#Pro system?");
            }
        }

        private static List<ConsoleCommandData> Commands { get; }

        public static bool AddConsoleCommand(ConsoleCommandData newCommand, Action<string[]> callback)
        {
            try
            {
                CrestronConsole.AddNewConsoleCommand(parameters =>
                {
                    // Splits the parameter text at spaces but keeps a double-quoted run as one
                    // argument, turning doubled quotes into one. For example, on "Room ""A""" 5
                    // gives on, Room "A" and 5. \G makes each match start where the last ended, so
                    // text that cannot match there, such as a leading space, ends the list.
                    var args = Regex.Matches(parameters, "\\G(\"((\"\"|[^\"])+)\"|(\\S+)) *")
                        .Cast<Match>()
                        .Select(match => Regex.Replace(match.Groups[2].Success ? match.Groups[2].Value : match.Groups[4].Value, "\"\"", "\""))
                        .ToArray();
                    callback(args);
                }, newCommand.Name, newCommand.Description, ConsoleAccessLevelEnum.AccessAdministrator, newCommand.HiddenCommand);
                // A command is added only after the console accepts it, so "--" lists only
                // registered commands, in registration order, hidden ones included.
                Commands.Add(newCommand);
                return true;
            }
            catch (Exception ex)
            {
                Log.Information(ex, "Unable to Add Console Command " + newCommand.Name + ", is this a Simpl#Pro system?");
                return false;
            }
        }

        private static void HelpAll(string command)
        {
            // The argument is ignored, and "--" itself is never put in Commands, so it does not
            // appear in its own list.
            Commands.ForEach(PrintAllCommands);
        }

        private static void PrintAllCommands(ConsoleCommandData data)
        {
            CrestronConsole.PrintLine("{0}: {1} Example: {2}", data.Name, data.Description, data.ExampleUsage);
        }
    }
}
