/*
 * Checks that the embedded bundle opens, that an unknown bundle name yields null, and that the
 * counts of missing declared assets in the shared host's start log match the diagnostic TSV
 * report. The Required rows in the report must number exactly the required count the loader gives.
 */
using System.IO;
using System.Linq;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using Xunit;

namespace RalneZo.Tests
{
    public class CoreAssetTests
    {
        [Fact]
        public void EmbeddedBundleOpensAndItsDeclaredAssetsAreReportedMissing()
        {
            Host host = Host.Instance;

            Assert.Contains("single AssetBundle load complete. Bundle=brivovelnature", host.StartLog);
            Assert.DoesNotContain("AssetBundle could not be loaded", host.StartLog);
            Assert.NotNull(AssetBundleRegistry.TryLoadEmbedded("brivovelnature", false));
            // Both counts are read back from the loader so the log check below can build the exact
            // expected text, for example "required=3, optional=1".
            int required = AssetLoader.CountMissingDeclared(AssetReleaseClass.Required);
            int optional = AssetLoader.CountMissingDeclared(AssetReleaseClass.Optional);
            Assert.True(required > 0);
            Assert.Contains("required=" + required + ", optional=" + optional, host.StartLog);
            string[] rows = File.ReadAllLines(DiagnosticReportPaths.GetPath("NORLAZO_MissingDeclaredAssets.tsv"));
            Assert.Equal("PrefabId\tCategory\tReleaseClass\tSuggestedAction", rows[0]);
            // Column 2 is ReleaseClass per the header checked above. The header itself holds
            // "ReleaseClass", not "Required", so it is not counted.
            Assert.Equal(required, rows.Count(r => r.Split('\t')[2] == "Required"));
        }

        [Fact]
        public void UnknownEmbeddedBundleIsNotOpened()
        {
            Assert.NotNull(Host.Instance.Console);

            Assert.Null(AssetBundleRegistry.TryLoadEmbedded("no_such_bundle", false));
        }
    }
}
