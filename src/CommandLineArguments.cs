using System;
using System.Collections.Generic;

namespace zaldatix.RalviRio.Common.IO
{
    /// <summary>
    /// Command-line arguments of the form /name or /name:value, with names matched without regard
    /// to case.
    /// </summary>
    public class CommandLineArguments
    {
        private readonly Dictionary<string, string> arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineArguments(string[] args_)
        {
            foreach (var arg in args_)
            {
                // The value is everything after the first colon, so a path keeps its own colons.
                var colon = arg.IndexOf(':');
                if (colon < 0)
                    this.arguments[arg.TrimStart('/')] = null;
                else
                    this.arguments[arg.Substring(0, colon).TrimStart('/')] = arg.Substring(colon + 1);
            }
        }

        public bool ArgumentSpecified(string name)
        {
            return this.arguments.ContainsKey(name);
        }

        public string RequireArgument(string name)
        {
            string value;
            if (!this.arguments.TryGetValue(name, out value) || value == null)
                throw new ArgumentException("The argument /" + name + ":<value> is missing.");
            return value;
        }
    }
}
