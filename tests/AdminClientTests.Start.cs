using System;
using System.IO;
using AdminClient;
using ToolControlGUI.AdminClient;
using ToolControlOperations.FileTransfer;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 001's start: what the Initializer reads, the preferences and the service the command line
    /// names.
    /// </summary>
    public partial class AdminClientTests
    {
        [Fact]
        public void BrokenPreferencesFile_FallsBackToTheDefaults()
        {
            UseNewProgramDataFolder();
            var locator = new FileTypesLocator(FileTypes.AdminClientPreferences);
            locator.CreateDirectoryIfDoesNotExist();
            File.WriteAllText(locator.FullPath, "<AdminPreferences><Language>Klingon");

            AdminPreferences preferences = new Initializer().ReadPreferencesFromFile();

            Assert.Equal(Languages.English, preferences.Language);
            Assert.False(preferences.StoreDatabaseInMemory);
            Assert.Empty(preferences.ServiceOptions);
        }

        [Theory]
        [InlineData("server1 8001", "server1:8001")]
        [InlineData("config server1 443 HTTPS", "server1:443 https")]
        [InlineData("", null)]
        [InlineData("config", null)]
        [InlineData("server1 port", null)]
        public void ServiceNamedOnTheCommandLine_IsTheOneInitializerUses_NoneLeavesTheChoiceToTheSelector(string commandLine, string expected)
        {
            AdminServiceConnectionInfo service = Initializer.GetServiceFromArguments(commandLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

            Assert.Equal(expected, service == null ? null : $"{service.ComputerName}:{service.Port}{(service.UseHttps ? " https" : "")}");
        }
    }
}
