/*
 * These tests read the packages written by TestPackage through ZipPackage, DirectoryPackage and
 * MaterialMaster. Each loaded value is checked against the JSON, glTF, CSV or binary content
 * written there. ExtractTo is tested for overwriting existing files, creating nested and empty
 * folders, and throwing on an entry that would land outside the target. The last test extracts a
 * zip to a folder and checks that DirectoryPackage returns the same values as ZipPackage.
 */
using System;
using System.IO;
using System.Linq;
using GaiaLib;
using GaiaLib.Serialization;
using Ionic.Zip;
using Xunit;

namespace Gaia.Tests
{
    public class PackageTests
    {
        [Fact]
        public void OpenReadsInfoAndTitleFallsBackToFileName()
        {
            using (var pack = ZipPackage.Open(TestPackage.Mgs("お墓.mgs")))
            {
                // The title in gaia.json is empty, so Title falls back to the file name without
                // its extension.
                Assert.Equal("お墓", pack.Title);
                Assert.Equal("p1", pack.Id);
                Assert.Equal("a comment", pack.Comment);
                Assert.Equal("2026-01-02 03:04", pack.OutputDateTime);
                var box = Assert.Single(pack.CutBoxes);
                Assert.Equal(new[] { 1f, 2f, 3f }, box.max);
                Assert.Equal(new[] { -1f, -2f, -3f }, box.min);
                Assert.Equal(16, box.matrix.Count);
                Assert.Equal(0.5f, box.color[3]);
            }
        }

        [Fact]
        public void LoadSceneReadsGroupsPartsAndMaterials()
        {
            using (var pack = ZipPackage.Open(TestPackage.Mgs()))
            {
                var scene = pack.LoadScene();
                Assert.Equal(new[] { "G1", "G2" }, scene.Groups.Select(g => g.Name));
                Assert.Equal("g2", scene.Groups[1].Id);
                var p1 = Assert.Single(scene.Groups[0].Parts);
                // The offsets match the bufferViews: positions at 0, normals at 36, UVs at 72 and
                // indices at 96. For example, 3 vertices × 3 floats × 4 bytes gives the 36 bytes
                // before the normals.
                Assert.Equal(("p1", 3, 3, 0, 36, 72, 96), (p1.Id, p1.VertexCount, p1.IndexCount, p1.PositionOffset, p1.NormalOffset, p1.UV1Offset, p1.IndexOffset));
                Assert.Equal("御影石", p1.Material);
                // Each name in gaia_options becomes a PartOption flag, and the flags are combined
                // with |.
                Assert.Equal(PartOption.Billboard | PartOption.NoCutBox, p1.Options);
                var p2 = scene.Groups[1].Parts[0];
                // P2's primitive has no TEXCOORD_0, and its UV1Offset is -1.
                Assert.Equal(-1, p2.UV1Offset);
                Assert.Equal(PartOption.Decal | PartOption.DecalRepeat, p2.Options);

                // The materials without gaia_material get "" as CatalogId; those same two are the
                // ones expected to carry a TypeHint.
                Assert.Equal(new[] { "M1", "", "M2", "" }, scene.Materials.Select(m => m.CatalogId));
                Assert.Equal(new[] { null, "Stainless", null, "Copper" }, scene.Materials.Select(m => m.TypeHint));
                var c = scene.Materials[0].BaseColor;
                Assert.Equal((0.5f, 0.25f, 1f, 1f), (c.r, c.g, c.b, c.a));
                // Material 1 has no pbrMetallicRoughness, so its base color takes the glTF default
                // factor of 1.
                Assert.Equal(1f, scene.Materials[1].BaseColor.g);
            }
        }

        [Fact]
        public void LoadPartMeshConvertsHandedness()
        {
            using (var pack = ZipPackage.Open(TestPackage.Mgs()))
            {
                var parts = pack.LoadScene().Groups.SelectMany(g => g.Parts).ToList();
                var mesh = pack.LoadPartMesh(parts[0]);
                // The positions (1,2,3), (4,5,6), (7,8,9) come back with z negated as -3, -6, -9,
                // while x is kept, so vertex 1 still has x = 4.
                Assert.Equal(new[] { -3f, -6f, -9f }, mesh.Positions.Select(p => p.z));
                Assert.Equal(4f, mesh.Positions[1].x);
                // The normals are stored as (0,0,1), so flipping z gives -1.
                Assert.Equal(-1f, mesh.Normals[2].z);
                // The stored UV y values 0.25, 0, 1 come back as 1 − y, that is 0.75, 1, 0.
                Assert.Equal(new[] { 0.75f, 1f, 0f }, mesh.UVs1.Select(uv => uv.y));
                // The indices 0,1,2 come back as 0,2,1; swapping the last two keeps the winding
                // right once z is flipped.
                Assert.Equal(new[] { 0, 2, 1 }, mesh.Indices);
                // A part whose primitive has no TEXCOORD_0 loads with UVs1 set to null.
                Assert.Null(pack.LoadPartMesh(parts[1]).UVs1);
            }
        }
            [Fact]
        public void LoadMaterialTableSkipsHeaderAndToleratesBadRows()
        {
            using (var pack = ZipPackage.Open(TestPackage.Mgs()))
            {
                var table = pack.LoadMaterialTable();
                Assert.False(table.IsMaster);
                // The CSV header row is skipped, and only the two data rows become entries.
                Assert.Equal(new[] { "M1", "M2" }, table.Entries.Select(e => e.Id));
                Assert.Equal(1000m, table.Entries[0].UnitPrice);
                Assert.Equal(new DateTime(2020, 1, 2), table.Entries[0].LastModified);
                Assert.Equal("fine", table.Entries[0].Description);
                // M2's "not a date" gives DateTime.MinValue, and its row has no description field,
                // so Description is null.
                Assert.Equal(DateTime.MinValue, table.Entries[1].LastModified);
                Assert.Null(table.Entries[1].Description);
            }
            // An empty "material" key is put in before "id", which gives a package with no
            // material table name. Both the zip and the extracted folder then yield an empty
            // table.
            var noTable = TestPackage.Zip(Path.Combine(TestPackage.TempDir(), "none.mgs"), TestPackage.Entries(TestPackage.GaiaJson.Replace("\"id\"", "\"material\":\"\",\"id\"")));
            using (var pack = ZipPackage.Open(noTable))
                Assert.Empty(pack.LoadMaterialTable().Entries);
            var noTableDir = Path.Combine(TestPackage.TempDir(), "none");
            ZipPackage.ExtractTo(noTable, noTableDir);
            using (var folder = DirectoryPackage.Open(noTableDir))
                Assert.Empty(folder.LoadMaterialTable().Entries);
        }

        [Fact]
        public void MaterialMasterUsesDefaultEntryWhenNameIsEmpty()
        {
            // Mgt() is called with the default empty material name, and the rows expected are
            // those of material_master.csv.
            using (var master = GaiaLib.Serialization.MaterialMaster.Open(TestPackage.Mgt()))
            {
                Assert.Equal("master note", master.Comment);
                var table = master.Load();
                Assert.True(table.IsMaster);
                Assert.Equal(new[] { "M1", "M3" }, table.Entries.Select(e => e.Id));
                Assert.Equal(1500m, table.Entries[0].UnitPrice);
            }
        }

        [Fact]
        public void LoadEstimationReadsItemsAccountTypesAndPrimaryMaterial()
        {
            using (var pack = ZipPackage.Open(TestPackage.Mgs()))
            {
                var est = pack.LoadEstimation();
                Assert.Equal(7300m, est.Total);
                Assert.Equal(new[] { "Base", "Alt", "Lamp" }, est.Items.Select(i => i.Name));
                var item = est.Items[0];
                Assert.Equal(7000m, item.Subtotal);
                Assert.Equal(EstimationAccountType.Item, item.AccountType);
                Assert.Equal(new[] { EstimationAccountType.Volume, EstimationAccountType.Item }, item.Details.Select(d => d.AccountType));
                // The first detail counts as primary, and GetPrimaryMaterial returns its material,
                // M1.
                Assert.True(item.Details[0].IsPrimary);
                Assert.False(item.Details[1].IsPrimary);
                Assert.Equal("M1", item.GetPrimaryMaterial());
                Assert.Equal(3d, item.GetTotalVolume());
                Assert.False(est.Items[1].Visible);
                Assert.Equal(EstimationAccountType.Volume, est.Items[1].AccountType);
                // Lamp's only detail has the type written as "Item", and its simple item material
                // is M2.
                Assert.Equal("M2", est.Items[2].GetSimpleItemMaterial());
            }
        }

        [Fact]
        public void ThumbnailsAndResources()
        {
            using (var pack = ZipPackage.Open(TestPackage.Mgs()))
            {
                Assert.Equal(new byte[] { 1, 2, 3 }, pack.LoadThumbnail());
                Assert.Equal(new byte[] { 4, 5 }, pack.LoadItemThumbnail("item.png", 0));
                Assert.Equal(new byte[] { 6 }, pack.LoadResource("res/logo.png"));
                // A resource that is not in the package gives null, not an exception.
                Assert.Null(pack.LoadResource("res/missing.png"));
            }
        }

        [Fact]
        public void ExtractToReplacesFilesAndRefusesEntryOutsideTarget()
        {
            var dir = TestPackage.TempDir();
            var older = Path.Combine(dir, "out", "a.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(older));
            File.WriteAllBytes(older, new byte[] { 9, 9, 9 });
            // The earlier a.bin, holding three 9s, is overwritten by the one-byte entry.
            ZipPackage.ExtractTo(TestPackage.Zip(Path.Combine(dir, "a.mgs"), ("a.bin", new byte[] { 1 })), Path.GetDirectoryName(older));
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(older));
            var nested = Path.Combine(dir, "nested.mgs");
            using (var zip = new ZipFile())
            {
                // A directory entry with no files still makes its folder; "sub/deep/c.bin" makes
                // both of its parent folders.
                zip.AddDirectoryByName("empty");
                zip.AddEntry("sub/deep/c.bin", new byte[] { 2 });
                zip.Save(nested);
            }
            ZipPackage.ExtractTo(nested, Path.Combine(dir, "nested"));
            Assert.True(Directory.Exists(Path.Combine(dir, "nested", "empty")));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(dir, "nested", "sub", "deep", "c.bin")));
            // "../evil.txt" would land beside "out". ExtractTo throws IOException, and no file is
            // written there.
            var bad = TestPackage.Zip(Path.Combine(dir, "bad.mgs"), ("../evil.txt", new byte[] { 1 }));
            var target = Path.Combine(dir, "out");
            Directory.CreateDirectory(target);
            Assert.Throws<IOException>(() => ZipPackage.ExtractTo(bad, target));
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
        }

        [Fact]
        public void DirectoryPackageGivesWhatZipPackageGives()
        {
            var mgs = TestPackage.Mgs("same.mgs");
            var dir = Path.Combine(Path.GetDirectoryName(mgs), "same");
            ZipPackage.ExtractTo(mgs, dir);
            using (var zip = ZipPackage.Open(mgs))
            using (var folder = DirectoryPackage.Open(dir))
            {
                Assert.Equal((zip.Title, zip.OutputDateTime, zip.Comment), (folder.Title, folder.OutputDateTime, folder.Comment));
                var a = zip.LoadScene();
                var b = folder.LoadScene();
                // The materials are compared as tuples, because the scene objects themselves are
                // not compared directly.
                Assert.Equal(a.Materials.Select(m => (m.Name, m.CatalogId, m.TypeHint, m.BaseColor.r)), b.Materials.Select(m => (m.Name, m.CatalogId, m.TypeHint, m.BaseColor.r)));
                Assert.Equal(a.Groups.SelectMany(g => g.Parts).Select(p => (p.Id, p.Options)), b.Groups.SelectMany(g => g.Parts).Select(p => (p.Id, p.Options)));
                Assert.Equal(zip.LoadItemThumbnail("item.png", 0), folder.LoadItemThumbnail("item.png", 0));
                Assert.Equal(zip.LoadPartMesh(a.Groups[0].Parts[0]).Positions, folder.LoadPartMesh(b.Groups[0].Parts[0]).Positions);
                Assert.Null(folder.LoadResource("res/missing.png"));
            }
        }
    }
}
