/*
 * Registers a console command and checks two things: that quoted arguments with doubled quotes are
 * split correctly, and that the "--" listing prints each command's name, description and example.
 */
using System;
using System.IO;
using Crestron.SimplSharp;
using ElsaRen.Helpers.ConsoleCommands;
using Xunit;

namespace ElsaRen.Tests
{
    public class ConsoleTests
    {
        [Fact]
        public void CommandsGetTheirArgumentsAndAreListed()
        {
            string[] received = null;
            var say = new ConsoleCommandData { Name = "say", Description = "Says the words", ExampleUsage = "say \"a b\" c" };
            Assert.True(ConsoleCommandHelper.AddConsoleCommand(say, args => received = args));

            // Inside quotes a doubled quote stands for one quote, so "a ""b""" becomes the single
            // argument a "b"; the double space before d gives no empty argument.
            Assert.True(CrestronConsole.RunCommand("say \"a \"\"b\"\"\" c  d"));
            Assert.Equal(new[] { "a \"b\"", "c", "d" }, received);

            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The listing is written to Console.Out, so stdout is redirected to catch it and
                // restored even if the run throws.
                Assert.True(CrestronConsole.RunCommand("--"));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("say: Says the words Example: say \"a b\" c", output.ToString());
        }
    }
}
