/*
 * These tests hand the Player url commands that carry file links or a download link, then check
 * its printed scene dump and the files left in its data folder. Each test builds a new PlayerRun,
 * so every run starts from an empty data folder of its own. The download test also starts a local
 * CatalogServer and sets http_proxy so the Player's HTTP requests go to that server.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Gaia.Tests
{
    public class LinkTests
    {
        /// <summary>
        /// Turns a local path into an absolute file URI string, the form the url command is given
        /// here.
        /// </summary>
        static string Link(string path) => new Uri(path).AbsoluteUri;

        [Fact]
        public void MasterLinkInstallsTheMasterAndRemovesTheFile()
        {
            var player = new PlayerRun();
            var mgt = TestPackage.Mgt();
            // Commands are joined with semicolons, and PlayerRun sends each one as its own input
            // line.
            var output = player.Run("url " + Link(mgt) + ";show");
            Assert.Contains("/Canvas/Master/Comment text=\"[master note]\"", output);
            Assert.Contains("UseMaster isOn=True", output);
            // Installing takes the linked .mgt away, while a copy stays in the data folder as
            // material_master.mgt.
            Assert.False(File.Exists(mgt));
            Assert.True(File.Exists(Path.Combine(player.Data, "material_master.mgt")));
        }

        [Fact]
        public void DesignLinkIsCopiedUnderTheFirstFreeNameAndOpened()
        {
            var player = new PlayerRun();
            var mgs = TestPackage.Mgs("abc.mgs");
            // The same .mgs is linked three times: the first copy keeps the name abc.mgs, and the
            // later ones get -1 and -2 suffixes.
            var output = player.Run("url " + Link(mgs) + ";show;url " + Link(mgs) + ";url " + Link(mgs) + ";show;frames 5");
            Assert.Contains("scene Integration", output);
            Assert.DoesNotContain("scene Selection", output);
            // Ordinal order puts "Sample.mgs" first, because an upper-case S sorts before any
            // lower-case letter.
            Assert.Equal(new[] { "Sample.mgs", "abc-1.mgs", "abc-2.mgs", "abc.mgs" },
                Directory.GetFiles(player.Designs).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.True(File.Exists(mgs));
        }

        [Fact]
        public void DownloadLinkFetchesTheDesignAndGoesBackToSelection()
        {
            var folder = TestPackage.TempDir();
            Directory.CreateDirectory(Path.Combine(folder, "designs"));
            File.Copy(TestPackage.Mgs(), Path.Combine(folder, "designs", "remote.mgs"));
            // The server is given 0 as its port, and the port it actually uses is read back from
            // Port.
            using (var server = new CatalogServer.Server(folder, 0))
            {
                var player = new PlayerRun();
                // The test expects a request for /designs/remote.mgs to be answered from
                // folder/designs/remote.mgs.
                player.Environment["http_proxy"] = "http://127.0.0.1:" + server.Port;
                var link = "tombstonedownload://download?url=" + Uri.EscapeDataString("http://gaia.example/designs/remote.mgs");
                // A design path is also passed on the command line, so "scene Selection" in the
                // output shows the download sent the Player back to the list.
                var output = player.Run("url " + link + ";frames 90;show", TestPackage.Mgs());
                Assert.Contains("scene Selection", output);
                Assert.Contains("Thumbnail(Clone)/Name text=\"remote\"", output);
                var saved = Path.Combine(player.Designs, "remote.mgs");
                var served = new FileInfo(Path.Combine(folder, "designs", "remote.mgs")).Length;
                Assert.Equal(served, new FileInfo(saved).Length);
                // A failed download leaves the saved design of that name as it was.
                player.Run("url " + link.Replace("designs", "missing") + ";frames 90");
                // Replace changes only the escaped target URL, because the scheme part contains no
                // "designs".
                Assert.Equal(served, new FileInfo(saved).Length);
            }
        }
    }
}
