using DentalConfig.Utils;
using log4net;
using Microsoft.Extensions.Logging.Abstractions;
using Welnodor.ThirdPartyConnector.Common.Model;
using Welnodor.ThirdPartyConnector.Common.Services;

namespace Welnodor.ThirdPartyConnector.Common.Tests;

/// <summary>
/// A subclass with one property of its own, to check that derived properties survive a save and
/// load.
/// </summary>
public class TestTransferMetadata : TransferMetadataBase
{
    public string ProjectName { get; set; }
}

public sealed class FileHandlerTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    private CaseStateMessageFileHandler CaseHandler(string dir, string extension = ".caseMessage", bool enforceId = false) =>
        new(NullLogger<CaseStateMessageFileHandler>.Instance,
            new CaseStateMessageFileHandlerConfiguration { MessageDirectory = dir, MessageFileExtension = extension, EnforceMessageIdInCaseMessageFile = enforceId });

    [Fact]
    public void SavesACaseStateMessageAsXmlNamedByCaseTimeAndId()
    {
        var id = Guid.NewGuid();
        // A fixed time and id, so the file name can be predicted exactly.
        var message = new CaseStateMessageInfo { CaseId = "A1", CaseState = "ACCEPTED", CaseStateMessageTime = new DateTime(2026, 12, 13, 14, 0, 0), CaseStateMessageId = id };

        Assert.True(CaseHandler(_dir).AddCaseStateMessage(message).Success);

        var file = Assert.Single(Directory.GetFiles(_dir));
        // The name is the case id, then the message time with seven fraction digits, then the
        // message id.
        Assert.Equal($"A1-20261213T1400000000000-{id}.caseMessage", Path.GetFileName(file));
        var loaded = XmlHelper.DeserializeFromXml<CaseStateMessageInfo>(file).Result;
        Assert.Equal(("ACCEPTED", id, (Guid?)null), (loaded.CaseState, loaded.CaseStateMessageId.Value, loaded.ReplyToCaseStateMessage));
        // A null reply id is left out of the XML, not written as an empty element.
        Assert.DoesNotContain("ReplyToCaseStateMessage", File.ReadAllText(file));
    }

    [Fact]
    public void CaseStateMessageRulesAndErrors()
    {
        // The directory must be absolute and the extension must start with a dot. With enforceId,
        // a message without an id throws. A blank case id throws.
        Assert.Throws<ArgumentException>(() => CaseHandler("relative/dir"));
        Assert.Throws<ArgumentException>(() => CaseHandler(_dir, "noDot"));
        Assert.Throws<ArgumentNullException>(() => CaseHandler(_dir, enforceId: true).AddCaseStateMessage(new CaseStateMessageInfo { CaseId = "A1" }));
        Assert.Throws<ArgumentException>(() => CaseHandler(_dir).AddCaseStateMessage(new CaseStateMessageInfo { CaseId = " " }));

        // A directory that does not exist gives a failed result, not an exception, and nothing is
        // written elsewhere.
        var missingDir = CaseHandler(Path.Combine(_dir, "missing")).AddCaseStateMessage(new CaseStateMessageInfo { CaseId = "A1" });
        Assert.False(missingDir.Success);
        Assert.Empty(Directory.GetFiles(_dir));
    }

    [Fact]
    public void SavesAndLoadsTransferMetadataInFileNameDateOrder()
    {
        var handler = new TransferMetadataFileHandler<TestTransferMetadata>(LogManager.GetLogger(GetType()), ".transfer");
        var later = new TestTransferMetadata { ProjectName = "later", CreationDateUtc = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc), MessageDirection = MessageDirection.Incoming };
        // Earlier is five minutes older but saved second, so the load order must come from the
        // time in the file names, not from the order of writing.
        var earlier = new TestTransferMetadata { ProjectName = "earlier", CreationDateUtc = later.CreationDateUtc.AddMinutes(-5), CaseStateMessageInfo = new CaseStateMessageInfo { CaseId = "A1" } };

        var saved = handler.SaveTransferMetadata(later, _dir, "P1");
        handler.SaveTransferMetadata(earlier, _dir, "P2");
        // Files with another extension are ignored on load.
        File.WriteAllText(Path.Combine(_dir, "other.txt"), "not metadata");

        Assert.Equal(Path.Combine(_dir, "P1-20261213T1000000000000.transfer"), saved.Result);
        // Saving also sets FullFileName on the object passed in.
        Assert.Equal(saved.Result, later.FullFileName);
        var loaded = handler.LoadTransferMetadataFromDirectory(_dir);
        Assert.True(loaded.Success);
        Assert.Equal(new[] { "earlier", "later" }, loaded.Result.Select(m => m.ProjectName));
        Assert.Equal(later.CreationDateUtc, loaded.Result[1].CreationDateUtc);
        Assert.Equal((MessageDirection.Incoming, saved.Result), (loaded.Result[1].MessageDirection, loaded.Result[1].FullFileName));
        Assert.Equal("A1", loaded.Result[0].CaseStateMessageInfo.CaseId);
    }

    [Fact]
    public void TransferMetadataErrorsAndUnreadableFiles()
    {
        var handler = new TransferMetadataFileHandler<TestTransferMetadata>(LogManager.GetLogger(GetType()), ".transfer");

        Assert.Throws<ArgumentException>(() => new TransferMetadataFileHandler<TestTransferMetadata>(LogManager.GetLogger(GetType()), "transfer"));
        Assert.False(handler.SaveTransferMetadata(new TestTransferMetadata(), _dir, " ").Success);
        // A relative path gives null rather than an exception.
        Assert.Null(handler.LoadTransferMetadataFromFile("relative.transfer"));

        var missing = handler.LoadTransferMetadataFromDirectory(Path.Combine(_dir, "missing"));
        // A directory that does not exist loads as success with an empty list.
        Assert.True(missing.Success);
        Assert.Empty(missing.Result);

        // A broken file is skipped; a file without a date in its name takes the load time.
        File.WriteAllText(Path.Combine(_dir, "broken.transfer"), "<not xml");
        handler.SaveTransferMetadata(new TestTransferMetadata { ProjectName = "x" }, _dir, "P1");
        // Renaming removes the time from the name.
        File.Move(Directory.GetFiles(_dir, "P1-*")[0], Path.Combine(_dir, "nodate.transfer"));
        // Taken before the load, so the load time can only be equal or later.
        var before = DateTime.UtcNow;
        var loaded = Assert.Single(handler.LoadTransferMetadataFromDirectory(_dir).Result);
        Assert.Equal("x", loaded.ProjectName);
        Assert.True(loaded.CreationDateUtc >= before);
    }

    public void Dispose() => Directory.Delete(_dir, true);
}
