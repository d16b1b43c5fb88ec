// Saves a DS Core case state message, then starts a copy of `tee` through the singleton launcher, streams a transfer
// metadata object to its stdin so it writes the metadata file, and loads the folder back (Linux: needs /usr/bin/tee).
using DSCoreConnector.Common;
using log4net;
using log4net.Config;
using Microsoft.Extensions.Logging.Abstractions;
using Welnodor.ThirdPartyConnector.Common.ApplicationLauncher;
using Welnodor.ThirdPartyConnector.Common.Model;
using Welnodor.ThirdPartyConnector.Common.Services;
using Welnodor.ThirdPartyConnector.Common.Utils;

var logger = Log4NetToMicrosoftExtensionsLoggingLoggerConverter.GetLoggerOfType<ExampleTransfer>();
// Adds a console appender to this assembly's log4net repository, so both loggers write to the
// console.
BasicConfigurator.Configure(LogManager.GetRepository(typeof(ExampleTransfer).Assembly));
var dir = Directory.CreateTempSubdirectory("connector-example").FullName;

var messages = new CaseStateMessageFileHandler(NullLogger<CaseStateMessageFileHandler>.Instance,
    new CaseStateMessageFileHandlerConfiguration { MessageDirectory = dir, MessageFileExtension = Constants.CaseStateMessageFileExtension });
var message = new CaseStateMessageInfo { CaseId = "A17", CaseState = "IN_DESIGN", CaseStateMessageTime = DateTime.UtcNow, CaseStateMessageId = Guid.NewGuid() };
Console.WriteLine($"Case state message saved: {messages.AddCaseStateMessage(message).Success}");

var handler = new TransferMetadataFileHandler<ExampleTransfer>(LogManager.GetLogger(typeof(ExampleTransfer)), ".transfer");
var metadata = new ExampleTransfer { ProjectName = "Crown 16", CreationDateUtc = DateTime.UtcNow, MessageDirection = MessageDirection.Incoming, CaseStateMessageInfo = message };
// Eight hex digits of a new GUID make the name unique per run, e.g. "ctee3f2a9b1c". That is 12
// characters, under the 15 Linux keeps as a process name.
var processName = "ctee" + Guid.NewGuid().ToString("N")[..8];
var exe = Path.Combine(dir, processName);
File.Copy("/usr/bin/tee", exe);
// Owner-only permissions, execute included; without execute the launcher cannot start the copy.
File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

var launcher = new SingletonApplicationLauncherBuilder(processName, exe).WithLogger(logger).SetTraceId("example")
    .SetCleanupMutexName(processName).SetCheckIsTrustedAssemblyFile(false).StreamDataToApplicationOnStart(metadata)
    .AddCommandLineArgument(handler.GetTransferMetadataFileName("A17", metadata.CreationDateUtc)).Build();
launcher.EnsureServiceProcessIsRunning(DateTime.UtcNow.AddSeconds(10));
foreach (var instance in launcher.GetInstancesCurrentlyRunning())
{
    // Waited on before the folder is read, so tee has finished writing the file.
    instance.Process.WaitForExit();
}

Console.WriteLine();
Console.WriteLine($"Files in {dir}:");
foreach (var file in Directory.GetFiles(dir).Order())
{
    Console.WriteLine("  " + Path.GetFileName(file));
}

foreach (var loaded in handler.LoadTransferMetadataFromDirectory(dir).Result)
{
    Console.WriteLine($"Loaded transfer '{loaded.ProjectName}' created {loaded.CreationDateUtc:O} ({loaded.MessageDirection}), case {loaded.CaseStateMessageInfo.CaseId} {loaded.CaseStateMessageInfo.CaseState}");
}

Directory.Delete(dir, true);

public class ExampleTransfer : TransferMetadataBase
{
    public string ProjectName { get; set; }
}
