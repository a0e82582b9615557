/*
 * Tests that MaterialInfo fetches the stone catalogue over HTTP from a local catalogue server,
 * caches it under Application.temporaryCachePath, and later loads the same stones from that cache
 * alone. Setup pumps Engine.Frame until the callback reports null, collecting the stones reported
 * before that, and AssertStones checks both runs the same way. The assembly runs its tests one at
 * a time, and these tests set process-wide state: the static cache path and http_proxy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gaia.Tests
{
    public class CatalogTests
    {
        static (MaterialInfo, List<StoneMaterial>) Setup()
        {
            var info = new GameObject("tombstone").AddComponent<MaterialInfo>();
            var reported = new List<StoneMaterial>();
            var finished = false;
            info.Setup(new[] { "G-BLACK", "G-NONE" }, new[] { "G-WHITE", "@logo.png", "@../evil.png" }, new[] { "@logo.png" }, new string[0], new string[0],
                m => { if (m == null) finished = true; else reported.Add(m); });
            // Waits at most 1000 frames with 5 ms sleeps each, about five seconds, before the
            // assertion below fails.
            for (int i = 0; i < 1000 && !finished; i++)
            {
                Engine.Frame();
                Thread.Sleep(5);
            }
            Assert.True(finished);
            return (info, reported);
        }

        static void AssertStones(MaterialInfo info, List<StoneMaterial> reported)
        {
            // G-NONE, though it is asked for, is expected to report nothing, and G-BLACK is
            // expected to come last.
            Assert.Equal(new[] { "G-WHITE", "@logo.png", "@../evil.png", "G-BLACK" }, reported.Select(m => m.id));
            var black = Assert.Single(info.stoneMaterials);
            Assert.Equal(("G-BLACK", 0.1f, 0.8f, 16), (black.id, black.metallic, black.smoothness, black.texture.width));
            Assert.Equal(30f / 255, black.texture.GetPixel(3, 3).r, 3);
            Assert.Same(black.texture, black.material.GetTexture(Shader.PropertyToID("_MainTex")));
            Assert.Equal(230f / 255, info.loadedMaterials[0].texture.GetPixel(0, 0).r, 3);
            Assert.Equal((4, "Unlit/Transparent"), (reported[1].texture.width, reported[1].material.shader.name));
            // evil.png does exist, one folder above resources, yet the path that climbs out to it
            // is expected to give no texture.
            Assert.Null(reported[2].texture);
        }

        [Fact]
        public void CatalogueIsDownloadedCachedAndUsedOffline()
        {
            Application.temporaryCachePath = TestPackage.TempDir();
            var cache = Path.Combine(Application.temporaryCachePath, "materials");
            Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, "resources"));
            File.WriteAllBytes(Path.Combine(Application.temporaryCachePath, "resources", "logo.png"), new Texture2D(4, 2).EncodeToPNG());
            File.WriteAllBytes(Path.Combine(Application.temporaryCachePath, "evil.png"), new Texture2D(5, 5).EncodeToPNG());
            using (var server = new CatalogServer.Server(TestPackage.Repo("stubs/catalog"), 0))
            {
                // Points HTTP traffic at the local server; the variable is never reset, so once
                // the server is disposed the offline run below cannot reach it and has to use the
                // cache.
                Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
                var (info, reported) = Setup();
                AssertStones(info, reported);
                Assert.StartsWith("G-BLACK,", File.ReadAllText(Path.Combine(cache, "catalog.csv")));
                Assert.True(File.Exists(Path.Combine(cache, "G-WHITE.png")));
            }
            // A row whose smoothness is no number, a short row and an empty one leave the rows after
            // them as they are.
            var csv = Path.Combine(cache, "catalog.csv");
            File.WriteAllText(csv, "G-ODD,odd.png,,0.5,smooth\nG-SHORT,short.png\n\n" + File.ReadAllText(csv));
            var (offline, offlineReported) = Setup();
            AssertStones(offline, offlineReported);
        }
    }
}
