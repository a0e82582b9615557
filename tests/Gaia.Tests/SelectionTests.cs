/*
 * These tests run the Player's selection screen through typed commands and read its printed scene
 * dump. Several tests call Run more than once on one PlayerRun, so what the Player keeps in its
 * data folder (the sample, the master, the background) carries over between runs. Some checks look
 * only at the text after the last "scene Selection", so that earlier dumps in the same output are
 * not counted.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Gaia.Tests
{
    public class SelectionTests
    {
        [Fact]
        public void SampleIsCopiedOnceAndDroppedDesignIsListed()
        {
            var player = new PlayerRun();
            Assert.Contains("/Thumbnail(Clone)/Name text=\"Sample\"", player.Run("show"));
            // Sample is still listed in a second run, with a 64x64 thumbnail image.
            Assert.Contains("/Thumbnail(Clone)/Image texture=64x64", player.Run("show"));
            File.Copy(TestPackage.Mgs(), Path.Combine(player.Designs, "Dropped.mgs"));
            var output = player.Run("show");
            Assert.Contains("Name text=\"Dropped\"", output);
            // The third run prints this message because Sample.mgs is already in the folder, so
            // the sample is not copied again.
            Assert.Contains("Sample.mgs is already exists", output);
        }

        [Fact]
        public void TileShowsDetailsAndDeleteAsksFirst()
        {
            var player = new PlayerRun();
            var output = player.Run("click Sample;show;click Delete;click DeleteCancel;click Background;show");
            Assert.Contains("InfoText text=\"墓石名：\u3000 サンプル墓石\\n作成日時： 2026-12-01 10:00\\nコメント： \\n見本のデザイン\\n\"", output);
            // After DeleteCancel and Background, the last dump has no Launcher left open.
            Assert.DoesNotContain("/Canvas/Launcher", output.Substring(output.LastIndexOf("scene Selection")));
            Assert.True(File.Exists(Path.Combine(player.Designs, "Sample.mgs")));

            output = player.Run("click Sample;click Delete;show;click DeleteOk;show");
            Assert.Contains("/Canvas/Launcher/ConfirmDialog/DeleteOk", output);
            Assert.False(File.Exists(Path.Combine(player.Designs, "Sample.mgs")));
            Assert.DoesNotContain("Thumbnail(Clone)", output.Substring(output.LastIndexOf("scene Selection")));
        }

        [Fact]
        public void MaterialMasterImportTurnsItsUseOnAndPersists()
        {
            var player = new PlayerRun();
            // The empty line after Import chooses no file, so UseMaster stays off and disabled.
            Assert.Contains("UseMaster isOn=False disabled", player.Run("click Import;;show"));
            var output = player.Run("click Import;" + TestPackage.Mgt() + ";show;toggle UseMaster;toggle UseMaster;click Sample;click Open;show");
            Assert.Contains("Comment text=\"[master note]\"", output);
            // Toggling twice brings UseMaster back to on.
            Assert.Contains("UseMaster isOn=True\n", output);
            Assert.True(File.Exists(Path.Combine(player.Data, "material_master.mgt")));
            Assert.Contains("scene Integration", output);
            // A new run still shows the master in use, so the setting is stored in the data
            // folder.
            Assert.Contains("UseMaster isOn=True\n", player.Run("show"));
        }

        [Fact]
        public void BackgroundIsChosenRememberedAndReset()
        {
            var player = new PlayerRun();
            var picture = TestPackage.Png(40, 30);
            Assert.Contains("BackgroundPanel texture=40x30", player.Run("click ChangeBackground;" + picture + ";show"));
            // The empty line after ChangeBackground chooses no picture, so the 40x30 background
            // stays.
            var output = player.Run("show;click ChangeBackground;;show;click ResetBackground;show");
            var shows = Regex.Split(output, "scene Selection").Skip(1).ToArray();
            Assert.Contains("BackgroundPanel texture=40x30", shows[0]);
            Assert.Contains("BackgroundPanel texture=40x30", shows[1]);
            // The reset brings back the 192x108 default and hides the ResetBackground button.
            Assert.Contains("BackgroundPanel texture=192x108", shows[2]);
            Assert.DoesNotContain("ResetBackground", shows[2]);
            Assert.Contains("BackgroundPanel texture=192x108", player.Run("show"));
        }

        [Fact]
        public void CommandLineDesignOpensAndOtherExtensionIsIgnored()
        {
            var player = new PlayerRun();
            Assert.Contains("scene Integration", player.Run("show", TestPackage.Mgs()));
            // A design path with a .txt extension does not open, and the Player stays on the
            // selection screen.
            Assert.Contains("scene Selection", player.Run("show", Path.ChangeExtension(TestPackage.Mgs(), ".txt")));
        }

        [Fact]
        public void VersionIsShownAndCloseQuits()
        {
            var output = new PlayerRun().Run("show;click Close;show");
            Assert.Contains("Version text=\"Ver 1.0\"", output);
            // Only the first show prints, because Close ends the Player before the second one.
            Assert.Single(Regex.Matches(output, "scene Selection\n"));
        }
    }
}
