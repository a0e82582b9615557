/*
 * TestPackage builds the files the tests read: a design package (.mgs) made of gaia.json, a glTF
 * scene, a binary buffer, a material CSV, an estimation, and small image and resource entries,
 * plus a material master (.mgt). Every file is written to a new folder from TempDir, so a test can
 * change or delete it. Zip writes any list of named entries, which also lets tests make packages
 * with odd or missing entries.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;

namespace Gaia.Tests
{
    /// <summary>Writes a small design package (.mgs) and a material master (.mgt) for the tests.</summary>
    static class TestPackage
    {
        /// <summary>
        /// The title is empty so that the name is taken from the file, and the one cutbox gives
        /// known min, max, matrix and color values.
        /// </summary>
        public const string GaiaJson = "{\"version\":\"1\",\"id\":\"p1\",\"title\":\"\",\"comment\":\"a comment\",\"output_datetime\":\"2026-01-02 03:04\"," +
            "\"estimations\":[\"estimation.json\"],\"cutboxes\":[{\"max\":[1,2,3],\"min\":[-1,-2,-3],\"matrix\":[1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1],\"color\":[1,0,0,0.5]}]}";

        /// <summary>
        /// The root node holds two groups, each with one part. Both meshes use the same accessors
        /// and buffer views, so both parts read the same bytes, but the second leaves out
        /// TEXCOORD_0. The gaia_id, gaia_options and gaia_material values sit in extras.
        /// </summary>
        public const string Scene = "{\"scenes\":[{\"nodes\":[0]}],\"nodes\":[" +
            "{\"name\":\"root\",\"children\":[1,2]}," +
            "{\"name\":\"G1\",\"extras\":{\"gaia_id\":\"g1\"},\"children\":[3]}," +
            "{\"name\":\"G2\",\"extras\":{\"gaia_id\":\"g2\"},\"children\":[4]}," +
            "{\"name\":\"P1\",\"mesh\":0,\"extras\":{\"gaia_id\":\"p1\"}}," +
            "{\"name\":\"P2\",\"mesh\":1,\"extras\":{\"gaia_id\":\"p2\"}}]," +
            "\"meshes\":[{\"primitives\":[{\"attributes\":{\"POSITION\":0,\"NORMAL\":1,\"TEXCOORD_0\":2},\"indices\":3,\"material\":0,\"extras\":{\"gaia_options\":[\"billboard\",\"no_cutbox\"]}}]}," +
            "{\"primitives\":[{\"attributes\":{\"POSITION\":0,\"NORMAL\":1},\"indices\":3,\"material\":1,\"extras\":{\"gaia_options\":[\"decal\",\"decal_repeat\"]}}]}]," +
            "\"accessors\":[{\"bufferView\":0,\"count\":3},{\"bufferView\":1,\"count\":3},{\"bufferView\":2,\"count\":3},{\"bufferView\":3,\"count\":3}]," +
            "\"bufferViews\":[{\"byteOffset\":0,\"byteLength\":36},{\"byteOffset\":36,\"byteLength\":36},{\"byteOffset\":72,\"byteLength\":24},{\"byteOffset\":96,\"byteLength\":12}]," +
            "\"materials\":[{\"name\":\"御影石\",\"pbrMetallicRoughness\":{\"baseColorFactor\":[0.5,0.25,1,1]},\"extras\":{\"gaia_material\":\"M1\"}}," +
            "{\"name\":\"ステンレス板\"},{\"name\":\"金箔\",\"extras\":{\"gaia_material\":\"M2\"}},{\"name\":\"銅\"}]}";

        /// <summary>
        /// The second data row has five fields and a date that cannot be parsed.
        /// </summary>
        public const string Csv = "id,name,price,unit,date,spare,description\nM1,Granite,1000,m3,2020-01-02,,fine\nM2,Black,2000,m3,not a date\n";

        public const string EstimationJson = "{\"items\":[" +
            "{\"name\":\"Base\",\"group\":\"grp\",\"thumbnail\":\"item.png\",\"subtotal\":7000,\"details\":[" +
            "{\"group\":\"g1\",\"material\":\"M1\",\"type\":\"volume\",\"volume\":2,\"unitPrice\":1000,\"price\":2000}," +
            "{\"group\":\"g1\",\"material\":\"M2\",\"type\":\"item\",\"count\":3,\"price\":5000}]}," +
            "{\"name\":\"Alt\",\"group\":\"grp\",\"visible\":false,\"enabled\":false,\"subtotal\":1000,\"details\":[" +
            "{\"group\":\"g2\",\"material\":\"M1\",\"volume\":1,\"unitPrice\":1000,\"price\":1000}]}," +
            "{\"name\":\"Lamp\",\"subtotal\":300,\"details\":[{\"group\":\"g2\",\"material\":\"M2\",\"type\":\"Item\",\"count\":2,\"price\":300}]}" +
            "],\"total\":7300}";

        /// <summary>
        /// The buffer holds 9 position floats (bytes 0–35), 9 normal floats (36–71), 6 UV floats
        /// (72–95) and 3 int indices (96–107), matching the bufferViews in Scene.
        /// </summary>
        public static byte[] Bin()
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms))
            {
                foreach (var f in new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0.25f, 1, 0, 0, 1 })
                    w.Write(f);
                foreach (var i in new[] { 0, 1, 2 })
                    w.Write(i);
            }
            // MemoryStream.ToArray still works after the writer has closed the stream.
            return ms.ToArray();
        }

        /// <summary>
        /// A test may pass its own gaia.json text; the other entries stay the same.
        /// </summary>
        public static (string, byte[])[] Entries(string gaiaJson = GaiaJson) => new[]
        {
            ("gaia.json", Encoding.UTF8.GetBytes(gaiaJson)),
            ("scene.gltf", Encoding.UTF8.GetBytes(Scene)),
            ("00000001.bin", Bin()),
            ("material.csv", Encoding.UTF8.GetBytes(Csv)),
            ("estimation.json", Encoding.UTF8.GetBytes(EstimationJson)),
            ("thumbnail.png", new byte[] { 1, 2, 3 }),
            ("item.png", new byte[] { 4, 5 }),
            ("res/logo.png", new byte[] { 6 }),
        };

        /// <summary>A path in the checkout, found above the test's folder.</summary>
        public static string Repo(string relative)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, relative);
        }

        public static string TempDir()
        {
            // A new GUID on each call means the folder is never shared between tests.
            var dir = Path.Combine(Path.GetTempPath(), "gaia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Zip(string path, params (string, byte[])[] entries)
        {
            using (var zip = new ZipFile())
            {
                foreach (var (name, bytes) in entries)
                    zip.AddEntry(name, bytes);
                zip.Save(path);
            }
            return path;
        }

        /// <summary>A blank picture of the given size, as a PNG file.</summary>
        public static string Png(int w, int h)
        {
            var path = Path.Combine(TempDir(), "picture.png");
            // The texture is encoded as created, with no pixels set.
            File.WriteAllBytes(path, new UnityEngine.Texture2D(w, h).EncodeToPNG());
            return path;
        }

        public static string Mgs(string name = "design.mgs") => Zip(Path.Combine(TempDir(), name), Entries());

        /// <summary>
        /// gaia.json marks this file as a material master and carries the comment and the material
        /// name; the CSV has rows M1 and M3.
        /// </summary>
        public static string Mgt(string material = "") => Zip(Path.Combine(TempDir(), "master.mgt"),
            ("gaia.json", Encoding.UTF8.GetBytes("{\"type\":\"material_master\",\"comment\":\"master note\",\"material\":\"" + material + "\"}")),
            ("material_master.csv", Encoding.UTF8.GetBytes("id,name,price,unit,date\nM1,Granite,1500,m3,2021-01-01\nM3,White,900,m3,2021-01-01\n")));
    }
}
