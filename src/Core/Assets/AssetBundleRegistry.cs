/*
 * Loads Unity AssetBundles from resources embedded in the executing assembly and caches each one
 * under the suffix the caller asks for. TryLoadEmbedded turns a suffix into a full manifest
 * resource name and opens its stream. It then hands the stream to LoadBuffered, which tries a
 * buffered LoadFromStream and falls back to an unbuffered one. A loaded bundle and its open stream
 * are stored under the same key and released together by Release, so the stream stays open as long
 * as the bundle is held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Core.Assets
{
    /// <summary>
    /// Loads Unity bundles directly from the plugin assembly's embedded resources.
    /// </summary>
    internal static class AssetBundleRegistry
    {
        /// <summary>
        /// Read buffer size for the buffered load: 128 × 1024 = 131072 bytes.
        /// </summary>
        internal const uint EmbeddedReadBufferBytes =
            128U * 1024U;

        /// <summary>
        /// Bundles, Streams and ResourceNames all compare keys ordinal and case-insensitive, so
        /// "Foo.bundle" and "foo.BUNDLE" share one entry.
        /// </summary>
        private static readonly Dictionary<string, AssetBundle> Bundles =
            new Dictionary<string, AssetBundle>(
                StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<string, Stream> Streams =
            new Dictionary<string, Stream>(
                StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps a suffix to its full resource name. Only successful lookups are stored, and neither
        /// Release nor Reset clears this cache.
        /// </summary>
        private static readonly Dictionary<string, string> ResourceNames =
            new Dictionary<string, string>(
                StringComparer.OrdinalIgnoreCase);

        internal static AssetBundle TryLoadEmbedded(
            string resourceSuffix,
            bool logMissing)
        {
            if (string.IsNullOrEmpty(resourceSuffix))
                return null;

            AssetBundle cached;
            // Under Unity's object equality a destroyed bundle compares equal to null, so it falls
            // through here and is loaded again rather than returned.
            if (Bundles.TryGetValue(resourceSuffix, out cached) && cached != null)
                return cached;

            // Clears any stale entry before the fresh load replaces it: a bundle left under this
            // key is unloaded and its stream disposed.
            Release(resourceSuffix);

            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = ResolveResourceName(assembly, resourceSuffix);
            if (resourceName == null)
            {
                // logMissing only silences this warning; the stream-open and load failures below
                // are always logged as errors.
                if (logMissing)
                {
                    ModLog.Warning(
                        "RalneZo: embedded AssetBundle resource not found: " +
                        resourceSuffix);
                }

                return null;
            }

            Stream stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                ModLog.Error(
                    "RalneZo: embedded AssetBundle stream could not be opened: " +
                    resourceName);
                return null;
            }

            // keepStream turns true only after both dictionaries hold the new bundle and stream.
            // On a null bundle or an exception, the finally block disposes the stream.
            bool keepStream = false;
            try
            {
                AssetBundle bundle = LoadBuffered(stream, resourceName);
                if (bundle == null)
                {
                    ModLog.Error(
                        "RalneZo: AssetBundle.LoadFromStream failed: " +
                        resourceName);
                    return null;
                }

                Bundles[resourceSuffix] = bundle;
                Streams[resourceSuffix] = stream;
                keepStream = true;
                return bundle;
            }
            finally
            {
                if (!keepStream)
                    stream.Dispose();
            }
        }

        internal static AssetBundle LoadEmbedded(string resourceSuffix)
        {
            // Same as TryLoadEmbedded with the missing-resource warning always on.
            return TryLoadEmbedded(resourceSuffix, logMissing: true);
        }

        internal static void Release(string resourceSuffix, bool unloadAllLoadedObjects = false)
        {
            if (string.IsNullOrEmpty(resourceSuffix))
                return;

            AssetBundle bundle;
            if (Bundles.TryGetValue(resourceSuffix, out bundle) && bundle != null)
                bundle.Unload(unloadAllLoadedObjects);

            // The entry is removed even when the stored bundle was already null or destroyed.
            Bundles.Remove(resourceSuffix);

            Stream stream;
            if (Streams.TryGetValue(resourceSuffix, out stream))
            {
                stream.Dispose();
                Streams.Remove(resourceSuffix);
            }
        }

        internal static void Reset()
        {
            // Keys are copied first because Release removes entries from Bundles during the loop.
            foreach (string key in new List<string>(Bundles.Keys))
                Release(key);
        }

        private static string ResolveResourceName(
            Assembly assembly,
            string resourceSuffix)
        {
            string cached;
            if (ResourceNames.TryGetValue(resourceSuffix, out cached))
                return cached;

            string[] names = assembly.GetManifestResourceNames();
            for (int index = 0; index < names.Length; index++)
            {
                // Matching is by ending only, and the first hit in manifest order wins. For
                // example, suffix "ui.bundle" matches both "X.ui.bundle" and "X.mainui.bundle",
                // whichever is listed first.
                if (!names[index].EndsWith(
                        resourceSuffix,
                        StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                ResourceNames[resourceSuffix] = names[index];
                return names[index];
            }

            return null;
        }

        private static AssetBundle LoadBuffered(Stream stream, string resourceName)
        {
            try
            {
                AssetBundle buffered =
                    AssetBundle.LoadFromStream(
                        stream,
                        0U,
                        EmbeddedReadBufferBytes);

                if (buffered != null)
                    return buffered;

                ModLog.Warning(
                    "RalneZo: buffered embedded AssetBundle load returned null for " +
                    resourceName + ". Retrying the legacy LoadFromStream path.");
            }
            catch (Exception exception)
            {
                ModLog.Warning(
                    "RalneZo: buffered embedded AssetBundle load failed for " +
                    resourceName + " (" + exception.GetType().Name + ": " +
                    exception.Message + "). Retrying the legacy LoadFromStream path.");
            }

            // The fallback rewinds to position 0 because the buffered attempt may have consumed
            // the stream, and a non-seekable stream cannot be rewound, so null is returned. An
            // exception from the fallback load escapes to TryLoadEmbedded, whose finally block
            // still disposes the stream.
            if (!stream.CanSeek)
                return null;

            stream.Position = 0L;
            return AssetBundle.LoadFromStream(stream);
        }
    }
}
