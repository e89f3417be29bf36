/*
 * Describes one console command: its name, help text, whether the console hides it, and the
 * example that "--" prints.
 */
namespace ElsaRen.Helpers.ConsoleCommands
{
    public class ConsoleCommandData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool HiddenCommand { get; set; }
        public string ExampleUsage { get; set; }
    }
}
