/*
 * End-to-end tests that run the player program on a design with a script of commands and check the
 * scene dumps it prints. Each `show` prints one dump of node paths with their materials, texts,
 * colours and cameras, and Open splits the output into these dumps for string matching. One
 * catalogue server runs for the whole class, and every player reaches it through http_proxy. Tests
 * that reuse one PlayerRun check what persists between its runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Gaia.Tests
{
    /// <summary>The catalogue server replacement, up for the tests of this class.</summary>
    public sealed class CatalogFixture : IDisposable
    {
        /// <summary>
        /// Port 0 leaves the choice of port to the server, which is read back through Server.Port.
        /// </summary>
        public readonly CatalogServer.Server Server = new CatalogServer.Server(TestPackage.Repo("stubs/catalog"), 0);
        public void Dispose() => Server.Dispose();
    }

    public class IntegrationTests : IClassFixture<CatalogFixture>
    {
        static readonly string Sample = TestPackage.Repo("Gaia/StreamingAssets/Samples/Sample.mgs");
        readonly CatalogFixture catalog;

        public IntegrationTests(CatalogFixture catalog) { this.catalog = catalog; }

        /// <summary>
        /// Each call gives a new PlayerRun unless the caller passes one; passing the same one lets
        /// later runs see what earlier runs left in its data.
        /// </summary>
        PlayerRun Player()
        {
            var player = new PlayerRun();
            player.Environment["http_proxy"] = "http://127.0.0.1:" + catalog.Server.Port;
            return player;
        }

        /// <summary>The design opened from the command line, its stones loaded; each `show` is one entry.</summary>
        string[] Open(string commands, PlayerRun player = null, string design = null)
        {
            // The 90 frames run before the given commands, giving the design and its stones time
            // to load.
            var output = (player ?? Player()).Run("frames 90;" + commands, design ?? Sample);
            // Text before the first dump is dropped, and each dump starts with its scene name,
            // such as Integration or Selection.
            return Regex.Split(output, "\nscene ").Skip(1).ToArray();
        }

        /// <summary>
        /// The trailing space keeps a path from matching a longer sibling, such as base-1 against
        /// base-10; a missing line gives an empty string, so Contains checks on it fail and
        /// DoesNotContain checks pass.
        /// </summary>
        static string Line(string show, string path) => show.Split('\n').FirstOrDefault(l => l.StartsWith(path + " ")) ?? "";

        const string Rows = "/EstimateCamera/Estimates/EstimateList/EstimateContent/";
        const string Group = Rows + "EstimateGroup(Clone)/Container/";

        [Fact]
        public void DesignLoadsWithItsGroupsPartsAndMaterials()
        {
            var show = Open("show")[0];
            Assert.StartsWith("Integration", show);
            Assert.Contains("/Controller/TombstoneName text=\"サンプル墓石\"", show);
            Assert.Contains("/Tombstone/竿石和型/stone-1 materials=[Standard#1E1E1E] triangles=12", show);
            // The 竿石 group shows only one item, 和型, so 洋型 has no nodes.
            Assert.DoesNotContain("/Tombstone/竿石洋型", show);
            Assert.Contains("/Tombstone/台石/base-1 materials=[Standard#E6E6E1] triangles=12", show);
            Assert.Contains("/Tombstone/台石/plate-1 materials=[Stainless]", show);
            Assert.Contains("collider", Line(show, "/Tombstone/台石/base-1"));
            Assert.Matches(@"/Tombstone/台石/base-1 .* position=\(-0\.50, 0\.00, 0\.00\)", show);
        }

        [Fact]
        public void EstimateListShowsRowsAndTotalAndPriceVisibilityPersists()
        {
            var player = Player();
            var shows = Open("show;click PriceButton;show", player);
            Assert.Contains(Rows + "台石/VolumeValue text=\"0.144 (切)\"", shows[0]);
            Assert.Contains(Rows + "プレート/VolumeValue text=\"1 (個)\"", shows[0]);
            Assert.Contains(Rows + "EstimateGroup(Clone)/Caption text=\"竿石\"", shows[0]);
            Assert.Contains(Group + "竿石 洋型/SubtotalValue text=\"￥150,000\"", shows[0]);
            Assert.Contains("TotalValue text=\"￥218,000-\"", shows[0]);
            // After PriceButton the total is masked and row subtotals are empty; a later run of
            // the same player still masks it, so the choice is kept in that player's data.
            Assert.Contains("TotalValue text=\"- - - -\"", shows[1]);
            Assert.Contains(Rows + "台石/SubtotalValue text=\"\"", shows[1]);
            Assert.Contains("TotalValue text=\"- - - -\"", Open("show", player)[0]);
            // Turning off a group's Visible toggle removes its rows from the dump.
            var collapsed = Open("toggle EstimateGroup(Clone)/Visible;show")[0];
            Assert.DoesNotContain(Group, collapsed);
        }

        [Fact]
        public void TapSelectsPartsOfItsItemAndEmptySpaceOrDragClears()
        {
            // The script taps the stone at the screen centre, taps near the top edge, drags
            // starting on the stone, clicks the 台石 row and taps the plate.
            var shows = Open("tap 960 540;show;tap 960 5;show;drag 40 0 left 960 540;show;click 台石;show;tap 960 400;show");
            Assert.Contains("/Tombstone/竿石和型/stone-1 materials=[Standard#1E1E1E, Highlight]", shows[0]);
            Assert.Contains("/Tombstone/竿石和型/stone-2 materials=[Standard#1E1E1E, Highlight]", shows[0]);
            Assert.Contains("selected=竿石 和型", shows[0]);
            Assert.DoesNotContain("Highlight", shows[1]);
            // A drag selects nothing, even one that starts on the stone.
            Assert.DoesNotContain("Highlight", shows[2]);
            Assert.Contains("/Tombstone/台石/base-1 materials=[Standard#E6E6E1, Highlight]", shows[3]);
            // The trailing space shows the plate carries no Highlight: clicking the row highlights
            // only base-1 of that group.
            Assert.Contains("/Tombstone/台石/plate-1 materials=[Stainless] ", shows[3]);
            Assert.DoesNotContain("stone-1 materials=[Standard#1E1E1E, Highlight]", shows[3]);
            // The plate, of no catalogue stone, selects its whole group.
            Assert.Contains("/Tombstone/台石/plate-1 materials=[Stainless, Highlight]", shows[4]);
            Assert.Contains("/Tombstone/台石/base-1 materials=[Standard#E6E6E1, Highlight]", shows[4]);
        }

        [Fact]
        public void StoneAppliesToSelectionAndRepricesEstimate()
        {
            var shows = Open("click MaterialButton;show;tap 960 540;click 白御影;show");
            Assert.Equal(3, Regex.Matches(shows[0], "ThumbnailButton\\(Clone\\)/Image texture=16x16").Count);
            Assert.Contains("ThumbnailButton(Clone)/Name text=\"灰御影\"", shows[0]);
            Assert.Contains(Group + "竿石 和型/MaterialName text=\"白御影\"", shows[1]);
            Assert.Contains(Group + "竿石 和型/SubtotalValue text=\"￥50,000\"", shows[1]);
            // The white stone drops the 和型 subtotal to 50,000 and the total from 218,000 to
            // 148,000, so that item stood at 120,000 before; the stone also takes the white colour
            // E6E6E1.
            Assert.Contains("TotalValue text=\"￥148,000-\"", shows[1]);
            Assert.Contains("/Tombstone/竿石和型/stone-1 materials=[Standard#E6E6E1]", shows[1]);

            // An item whose stones are none of its primary material: the row selects no part, and a
            // stone changes nothing.
            var other = Open("show;click 竿石 和型;click MaterialButton;click 白御影;show", null, SampleWith("\"G-BLACK\"", "\"G-GRAY\""));
            // Clicking the row and the stone must not print an error.
            Assert.DoesNotContain("error:", other[0]);
            Assert.Contains("/Tombstone/竿石和型/stone-1 materials=[Standard#1E1E1E]", other[1]);
        }

        /// <summary>The sample with a text replaced in its estimate.</summary>
        static string SampleWith(string from, string to)
        {
            // Copies every entry of the sample into a new archive, changing only estimation.json,
            // where each occurrence of the text is replaced in its UTF-8 contents; the returned
            // path is used as the design.
            using (var zip = Ionic.Zip.ZipFile.Read(Sample))
                return TestPackage.Zip(Path.Combine(TestPackage.TempDir(), "variant.mgs"), zip.Entries.Select(e =>
                {
                    var bytes = new MemoryStream();
                    e.Extract(bytes);
                    if (e.FileName != "estimation.json") return (e.FileName, bytes.ToArray());
                    return (e.FileName, System.Text.Encoding.UTF8.GetBytes(System.Text.Encoding.UTF8.GetString(bytes.ToArray()).Replace(from, to)));
                }).ToArray());
        }

        [Fact]
        public void MaterialMasterIsMergedAndRepricesEstimate()
        {
            var player = Player();
            // The import and the reopening run in the same player, so the merged master is still
            // there for the run below.
            player.Run("click Import;" + MasterWithRed() + ";click Sample;click Open");
            var show = Open("click MaterialButton;show", player)[0];
            // The master raises 和型 from 120,000 to 128,000 and the total by the same 8,000, from
            // 218,000 to 226,000; G-BLACK gets the master's name and G-RED is added as a new
            // stone.
            Assert.Contains(Group + "竿石 和型/SubtotalValue text=\"￥128,000\"", show);
            Assert.Contains("TotalValue text=\"￥226,000-\"", show);
            Assert.Contains("ThumbnailButton(Clone)/Name text=\"黒御影(マスター)\"", show);
            Assert.Contains("ThumbnailButton(Clone)/Name text=\"赤御影\"", show);
            Assert.Contains("normalColor=RGBA(0.500, 0.600, 0.700, 1.000)", show);
        }

        static string MasterWithRed() => TestPackage.Zip(Path.Combine(TestPackage.TempDir(), "red.mgt"),
            ("gaia.json", System.Text.Encoding.UTF8.GetBytes("{\"comment\":\"2026\"}")),
            ("material_master.csv", System.Text.Encoding.UTF8.GetBytes(
                "id,name,price,unit,date\nG-BLACK,黒御影(マスター),1600000,m3,2026-12-01\nG-RED,赤御影,2000000,m3,2026-12-01\n")));

        [Fact]
        public void ItemVisibilityShowsOneItemOfAGroup()
        {
            var shows = Open("toggle 竿石 洋型/Visible;show;toggle 台石/Visible;show");
            Assert.Contains(Group + "竿石 洋型/Visible isOn=True", shows[0]);
            Assert.Contains(Group + "竿石 和型/Visible isOn=False", shows[0]);
            Assert.Contains("/Tombstone/竿石洋型/stone-3", shows[0]);
            Assert.DoesNotContain("/Tombstone/竿石和型", shows[0]);
            // Swapping 和型 (120,000) for 洋型 (150,000) gives 218,000 − 120,000 + 150,000 = 248,000;
            // hiding 台石 then takes 90,000 off, which leaves 158,000.
            Assert.Contains("TotalValue text=\"￥248,000-\"", shows[0]);
            Assert.DoesNotContain("/Tombstone/台石", shows[1]);
            Assert.Contains("TotalValue text=\"￥158,000-\"", shows[1]);
        }

        [Fact]
        public void CutBoxButtonSwitchesCutMeshes()
        {
            // Each click flips the cut state: dumps 0 and 2 are uncut and dump 1 is cut, and the
            // last check shows that a cut also applies to 洋型 after it becomes visible.
            var shows = Open("show;click CutBoxButton;show;click CutBoxButton;show;click CutBoxButton;toggle 竿石 洋型/Visible;show");
            Assert.Contains("/Controller/CutBoxButton", shows[0]);
            Assert.Contains("base-1 materials=[Standard#E6E6E1] triangles=12", shows[0]);
            Assert.DoesNotContain("base-1 materials=[Standard#E6E6E1] triangles=12", shows[1]);
            Assert.Contains("plate-1 materials=[Stainless] triangles=12", shows[1]);
            Assert.DoesNotContain("stone-1 materials=[Standard#1E1E1E] triangles=12", shows[1]);
            Assert.Contains("base-1 materials=[Standard#E6E6E1] triangles=12", shows[2]);
            Assert.Matches(@"/Tombstone/竿石洋型/stone-3 materials=\[\S+\] triangles=(?!12 )", shows[3]);
            // Renaming the cutboxes key in gaia.json leaves the design without cut boxes, and then
            // no CutBoxButton appears.
            var noBox = TestPackage.Zip(Path.Combine(TestPackage.TempDir(), "nobox.mgs"), TestPackage.Entries(TestPackage.GaiaJson.Replace("cutboxes", "unused")));
            Assert.DoesNotContain("/Controller/CutBoxButton", Open("show", null, noBox)[0]);
        }

        /// <summary>
        /// Takes the position that follows the four rect fields of the Main Camera line, or an
        /// empty string when there is no such line.
        /// </summary>
        static string Camera(string show) => Regex.Match(show, @"Main Camera rect=\S+ \S+ \S+ \S+ position=(\(.*\))").Groups[1].Value;

        [Fact]
        public void CameraFramesOrbitsPansDolliesAndZoomsWithinLimits()
        {
            // Nine dumps: the framing, then after an orbit, a middle-button pan, a right-button
            // dolly, a small pinch, two large pinches, a drag starting at (960, 50) with the
            // material panel open, and a plain drag.
            var shows = Open("show;drag 100 0;show;drag 100 0 middle;show;drag 0 -100 right;show;pinch 1.05;show;pinch 3;show;pinch 3;show;" +
                "click MaterialButton;drag 100 0 left 960 50;show;drag 100 0;show");
            var cams = shows.Select(Camera).ToArray();
            Assert.Equal("(0.00, 0.84, -2.35)", cams[0]);
            // The first six positions all differ; the second large pinch leaves the camera where
            // the first one put it, the drag at (960, 50) moves nothing, and the plain drag moves
            // it again.
            Assert.Equal(6, cams.Take(6).Distinct().Count());
            Assert.Equal(cams[5], cams[6]);
            Assert.Equal(cams[6], cams[7]);
            Assert.NotEqual(cams[7], cams[8]);
        }

        [Fact]
        public void PanelsShadowsAndExit()
        {
            var player = Player();
            // The material panel's button is darkened while the panel is open and the background
            // panel replaces it; No keeps the Integration scene and Yes moves to Selection; a
            // later run of the same player still has shadows off.
            var shows = Open("click MaterialButton;show;click BackgroundButton;show;click ShadowButton;click ExitButton;show;click No;show;click ExitButton;click Yes;show", player);
            Assert.Contains("/MaterialCamera ", shows[0]);
            Assert.Contains("/Controller/MaterialButton color=RGBA(0.700, 0.700, 0.700, 1.000)", shows[0]);
            Assert.DoesNotContain("/MaterialCamera ", shows[1]);
            Assert.Contains("/BackgroundCamera ", shows[1]);
            Assert.Contains("/Controller/MaterialButton color=RGBA(1.000, 1.000, 1.000, 1.000)", shows[1]);
            Assert.Contains("/Sun shadows=None", shows[2]);
            Assert.Contains("/Controller2/ConfirmExit", shows[2]);
            Assert.StartsWith("Integration", shows[3]);
            Assert.DoesNotContain("ConfirmExit", shows[3]);
            Assert.StartsWith("Selection", shows[4]);
            Assert.Contains("/Sun shadows=None", Open("show", player)[0]);
        }

        [Fact]
        public void BackdropsSetSkyLightGroundAndPhoto()
        {
            // Picks background thumbnails 2, 5 and 3, then 5 and 4, the last one followed by the
            // 40x30 image from TestPackage.Png, which becomes the photo backdrop.
            var shows = Open("click BackgroundButton;click ThumbnailButton(Clone)#2;show;click ThumbnailButton(Clone)#5;show;" +
                "click ThumbnailButton(Clone)#3;show;click ThumbnailButton(Clone)#5;click ThumbnailButton(Clone)#4;" + TestPackage.Png(40, 30) + ";show");
            Assert.Equal(6, Regex.Matches(shows[0], "BackgroundSetting/.*ThumbnailButton\\(Clone\\)/Image texture=16x16").Count);
            Assert.Contains("skybox=SkyboxPlus/Cubemap ambient=Skybox reflection=Custom", shows[0]);
            Assert.Contains("/Sun shadows=Soft rotation=(50.00, 30.00, 0.00)", shows[0]);
            Assert.Contains("ambient=Flat reflection=Custom", shows[1]);
            Assert.Contains("reflection=Skybox", shows[2]);
            Assert.DoesNotContain("/Ground ", shows[2]);
            Assert.Contains("/PictureCanvas/PictureRenderPanel texture=40x30", shows[3]);
            Assert.Contains("skybox=Default-Skybox ambient=Skybox", shows[3]);
        }

        [Fact]
        public void AccessoryIsPlacedAndErased()
        {
            // Tapping with the Vase toggle on places a vase and turns the toggle off; tapping the
            // vase again offers EraseButton, which removes the vase.
            var shows = Open("click AdditionButton;toggle Vase;tap 960 150;show;tap 960 150;show;click EraseButton;show");
            Assert.Matches(@"/Vase/Vase\(Clone\) materials=\[Vase\]", shows[0]);
            Assert.Contains("Vase isOn=False", shows[0]);
            Assert.Contains("/AdditionCamera/AdditionSetting/EraseButton", shows[1]);
            Assert.DoesNotContain("/Vase/Vase(Clone)", shows[2]);
        }

        [Fact]
        public void ScreenshotIsWrittenAndDialogShown()
        {
            var player = Player();
            // HOME is set to the player's data folder, so the screenshot lands under Pictures/Gaia
            // there.
            player.Environment["HOME"] = player.Data;
            var shows = Open("click ScreenshotButton;show;click ScreenshotOk;show", player);
            Assert.Contains("/Controller3/ScreenshotDialog", shows[0]);
            Assert.DoesNotContain("ScreenshotDialog", shows[1]);
            var file = Assert.Single(Directory.GetFiles(Path.Combine(player.Data, "Pictures", "Gaia"), "Gaia *.png"));
            var tex = new UnityEngine.Texture2D(2, 2);
            // The file is read back with the stub's LoadImage, and the screenshot is 1920×1080.
            Assert.True(tex.LoadImage(File.ReadAllBytes(file)));
            Assert.Equal((1920, 1080), (tex.width, tex.height));
        }

        [Fact]
        public void WebCameraSwapsViewAndRemembersDevice()
        {
            var player = Player();
            // Three fake camera devices: ChangeCameraButton steps from front to back, and a later
            // run of the same player steps on to side, so the choice is stored in
            // PlayerPrefs.json.
            player.Environment["GAIA_WEBCAMS"] = "front,back,side";
            var shows = Open("click WebCamButton;show;click ChangeCameraButton;click WebCamButton;show", player);
            Assert.Contains("/WebCamCanvas/VideoRenderPanel texture=1280x720", shows[0]);
            // The ground is hidden while the webcam view is on, and clicking WebCamButton again
            // brings it back.
            Assert.DoesNotContain("/Ground ", shows[0]);
            Assert.Contains("/Controller3/ChangeCameraButton", shows[0]);
            Assert.Contains("/Ground ", shows[1]);
            Assert.Contains("\"gaia.camera\": \"back\"", File.ReadAllText(Path.Combine(player.Data, "PlayerPrefs.json")));
            Open("click WebCamButton;click ChangeCameraButton", player);
            Assert.Contains("\"gaia.camera\": \"side\"", File.ReadAllText(Path.Combine(player.Data, "PlayerPrefs.json")));
        }

        [Fact]
        public void EstimatePanelOpensAndCloses()
        {
            var shows = Open("click EstimateButton;show;click EstimateButton;show");
            // Opening the panel gives the estimate camera the right 40% of the screen and the main
            // camera the left 60%; closing it moves the estimate viewport to x 1.00 with zero
            // width.
            Assert.Contains("/EstimateCamera rect=(x:0.60, y:0.00, width:0.40, height:1.00)", shows[0]);
            Assert.Contains("Main Camera rect=(x:0.00, y:0.00, width:0.60, height:1.00)", shows[0]);
            Assert.Contains("EstimateButton color=RGBA(1.000, 1.000, 1.000, 1.000) sprite=隠す", shows[0]);
            Assert.Contains("/EstimateCamera rect=(x:1.00, y:0.00, width:0.00, height:1.00)", shows[1]);
            Assert.Contains("sprite=見積", shows[1]);
        }

        [Fact]
        public void BillboardTurnsToCameraAndDecalHasNoCollider()
        {
            // Uses the test package design: after an orbit the printed line of billboard p1
            // changes, and decal p2 has no collider.
            var shows = Open("show;drag 300 0;show", null, TestPackage.Mgs());
            var before = Line(shows[0], "/Tombstone/G1/p1");
            Assert.Contains("rotation=", before);
            Assert.NotEqual(before, Line(shows[1], "/Tombstone/G1/p1"));
            Assert.DoesNotContain("collider", Line(shows[0], "/Tombstone/G2/p2"));
        }
    }
}
