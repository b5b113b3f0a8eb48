using System;
using Xunit;
using zaldatix.RalviRio.Common.IO;

namespace zaldatix.RalviRio.ServiceInstaller.Tests
{
    public class ServiceInstallerTests
    {
        [Fact]
        public void CommandLineRules()
        {
            var args = new CommandLineArguments(new[] { "/INSTALL", @"/path:C:\Program Files\App\app.exe", "/dependencies:" });
            Assert.True(args.ArgumentSpecified("install"));
            Assert.Equal(@"C:\Program Files\App\app.exe", args.RequireArgument("Path"));
            Assert.Equal("", args.RequireArgument("dependencies"));
            Assert.Contains("/name", Assert.ThrowsAny<Exception>(() => args.RequireArgument("name")).Message);
        }
    }
}
