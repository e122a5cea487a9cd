/*
 * Writes a text report of every loaded ParticleSystem whose GameObject name contains "Sparkles" or
 * "EvilSmoke", listing its hierarchy path, whether it is active, its shape type and its shape
 * mesh. It runs only when full diagnostics are enabled. Any exception is reported once through
 * ModLog.WarningOnce instead of propagating.
 */
using System;
using System.Text;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    internal static class ParticleShapeAuditService
    {
        internal static void Write()
        {
            if (!Brivovel.Core.Configuration.UnboundConfig.FullDiagnosticsEnabled)
                return;

            try
            {
                // Resources.FindObjectsOfTypeAll also returns inactive objects and loaded assets
                // that are not in a scene, which is why the title mentions loaded assets.
                var currentParticles = Resources.FindObjectsOfTypeAll<ParticleSystem>();
                var text = new StringBuilder(2048);
                text.AppendLine("Particle emitter audit: Sparkles / EvilSmoke (runtime + loaded assets)");

                int matched = 0;
                for (int i = 0; i < currentParticles.Length; i++)
                {
                    var ps = currentParticles[i];
                    if (ps == null)
                        continue;

                    var name = ps.gameObject.name;
                    // The match is a case-insensitive substring test, so "FX_sparkles_small"
                    // counts.
                    bool interesting =
                           name.IndexOf("Sparkles", StringComparison.OrdinalIgnoreCase) >= 0
                        || name.IndexOf("EvilSmoke", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (!interesting)
                        continue;

                    matched++;
                    var shape = ps.shape;
                    var mesh = shape.mesh;
                    var path = name;
                    var parent = ps.transform.parent;
                    // Walks up to the root, prepending each parent's name; an emitter named
                    // Sparkles under FX under Root yields "Root/FX/Sparkles".
                    while (parent != null)
                    {
                        path = parent.name + "/" + path;
                        parent = parent.parent;
                    }

                    text.Append(path)
                        .Append(" | active=").Append(ps.gameObject.activeInHierarchy)
                        .Append(" | shape=").Append(shape.shapeType)
                        .Append(" | mesh=").Append(mesh != null ? mesh.name : "<none>")
                        .Append(" | vertices=").Append(mesh != null ? mesh.vertexCount.ToString() : "n/a")
                        .AppendLine();
                }

                // The count is known only after the loop, so it is inserted at the very start,
                // above the title line.
                text.Insert(0, "MatchedEmitters=" + matched + Environment.NewLine);

                DiagnosticReportPaths.EnsureDirectory();
                System.IO.File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_ParticleEmitterAudit.txt"), text.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("particle-shape-audit", "Particle shape audit failed: " + ex.Message);
            }
        }
    }
}
