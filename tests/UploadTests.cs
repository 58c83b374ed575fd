/*
 * Drives the upload handler end to end through one Site shared by the whole class. It checks that
 * a file sent in chunks is written in order, and where a file lands with and without a UserId. It
 * also checks that a user id leading out of the target folder is refused. The tests expect the
 * user id to become a subfolder of the target folder.
 */
namespace UploadHandler.Tests;

public class UploadTests(Site site) : IClassFixture<Site>
{
    [Fact]
    public async Task FileSentInTwoChunksLandsInTheUsersFolder()
    {
        var userFolder = Path.Combine(Site.Folder, "UserUploads", "1000");
        // Clears files from earlier runs so that stale content can't pass the check.
        if (Directory.Exists(userFolder)) Directory.Delete(userFolder, true);
        // Bytes vary with the index: i=1 gives 7, and i=256 gives 1793, stored as 1. A chunk
        // written at the wrong offset therefore changes the file.
        var data = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7 + i / 256)).ToArray();

        var first = await site.PostChunk("report.bin", 0, data[..1000], "UserUploads/", "1000");
        var second = await site.PostChunk("report.bin", 1000, data[1000..], "UserUploads/", "1000");

        Assert.Equal("1000", await first.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
        // The reply counts bytes through the end of the chunk: 2000 bytes after writing at
        // position 1000, not the chunk's length.
        Assert.Equal("2000", await second.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(userFolder, "report.bin")));
    }

    /// <summary>
    /// When the target folder already ends in the user id, no second 1000 folder is added.
    /// </summary>
    [Theory]
    [InlineData("UserUploads/", null, "UserUploads")]
    [InlineData("UserUploads/1000/", "1000", "UserUploads/1000")]
    public async Task FileLandsInTheTargetFolderWhenNoUserFolderIsAdded(string targetFolder, string? userId, string expectedFolder)
    {
        var fileName = $"{Guid.NewGuid():N}.txt";

        (await site.PostChunk(fileName, 0, [1, 2, 3], targetFolder, userId)).EnsureSuccessStatusCode();

        Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(Site.Folder, expectedFolder, fileName)));
    }

    [Theory]
    [InlineData("../x")]
    [InlineData("../UserUploads2")]
    public async Task UserIdLeadingOutsideTheTargetFolderIsRefused(string userId)
    {
        // UserUploads/../x resolves to site/x; ../UserUploads2 is a sibling folder that shares the
        // target folder's prefix. Deleting it first makes its absence afterwards prove nothing was
        // created.
        var outside = Path.GetFullPath(Path.Combine(Site.Folder, "UserUploads", userId));
        if (Directory.Exists(outside)) Directory.Delete(outside, true);

        var response = await site.PostChunk("escape.txt", 0, [1, 2, 3], "UserUploads/", userId);

        Assert.Equal(500, (int)response.StatusCode);
        Assert.Contains("The user folder must be located inside the target folder.", await response.Content.ReadAsStringAsync());
        Assert.False(Directory.Exists(outside));
    }
}
