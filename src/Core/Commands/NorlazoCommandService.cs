/*
 * Registers the mod's admin and debug console commands with Valheim's Terminal and implements
 * their handlers. RegisterTerminalCommands builds every command through Register once per
 * _registered cycle. It adds the Upgrade World commands and their legacy aliases only when that
 * integration is detected at registration time. Each handler reads at most its first argument
 * through GetFirstArgument, checks a readiness or config gate, calls a service and reports through
 * Print, which writes to the invoking terminal and to the diagnostic log. Reset clears both flags
 * and resets the Upgrade World and forge admin services, so a later call registers again.
 */
using BepInEx.Bootstrap;
using Brivovel.Alchemy;
using Brivovel.Core.Assets;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Equipment;
using Brivovel.Features;
using Brivovel.Features.Interface;
using Brivovel.Features.QualityOfLife;
using Brivovel.Locations;
using UnityEngine;

namespace Brivovel.Core.Commands
{
    internal static class NorlazoCommandService
    {
        /// <summary>
        /// Initialize sets _initialized, and registration checks it first. _registered turns
        /// RegisterTerminalCommands into a no-op after its first complete run, until Reset clears
        /// it.
        /// </summary>
        private static bool _initialized;
        private static bool _registered;

        internal static void Initialize()
        {
            // Only raises the flag and sets nothing else up; RegisterTerminalCommands calls this
            // itself while the flag is still false.
            _initialized = true;
        }

        internal static void RegisterTerminalCommands()
        {
            if (_registered)
                return;

            if (!_initialized)
                Initialize();

            // Commands are registered in this order. The help text is a separate fixed string and
            // is not built from these calls.
            Register(
                "norlazo_help",
                "Shows RalneZo admin/debug commands.",
                ShowHelp);

            // This handler makes no permission check of its own; it prints the string that
            // TeleportAdministrator returns.
            Register(
                "norlazo_yggdrasil_tp",
                "Admin: teleport onto a verified Yggdrasil branch collider (devcommands required).",
                args => Print(args.Context, NorlazoYggdrasilBranchService.TeleportAdministrator()));

            Register(
                "norlazo_status",
                "Shows NORLAZO runtime readiness and optional integration status.",
                ShowStatus);

            // Both forge commands drive the same ForgeAdminModeService.AlwaysSucceed flag, with
            // norlazo_forge_test_chance inverting on and off.
            Register(
                "norlazo_forge_always_success",
                "Forge admin guaranteed outcome override: on|off|status (default off).",
                ForgeAlwaysSuccess);

            Register(
                "norlazo_forge_test_chance",
                "Legacy alias: on=normal RNG, off=100% success.",
                ForgeTestChance);
            Register(
                "norlazo_diag",
                "Runs the read-only NORLAZO content + design diagnostics when ObjectDB/ZNetScene are ready.",
                RunDiagnostics);

            Register(
                "norlazo_weather",
                "Exports live EnvMan environments and biome assignments (Debug Mode required).",
                RunWeatherReport);

            Register(
                "norlazo_bake_alchemy_icons",
                "Bakes all runtime-generated Alchemy item icons to PNG under BepInEx/config.",
                BakeAlchemyIcons);


            Register(
                "norlazo_bake_icon",
                "Exports a 256px transparent PNG for a registered prefab. Usage: norlazo_bake_icon <prefabId>.",
                BakeSinglePrefabIcon);

            Register(
                "norlazo_design_audit",
                "Runs the read-only NORLAZO design audit export for build pieces, processing, consumables and equipment.",
                RunDesignAudit);

            Register(
                "norlazo_validate_release",
                "Runs the strict read-only NORLAZO release gate.",
                RunReleaseValidation);

            Register(
                "norlazo_diag_staticrock",
                "Exports a one-shot diagnostic of NORLAZO StaticRock materials (Debug Mode required).",
                DiagnoseStaticRock);

            Register(
                "norlazo_perf_snapshot",
                "Writes a bounded NORLAZO runtime/performance snapshot (Debug Mode required).",
                RunPerformanceSnapshot);

            Register(
                "norlazo_instance_census",
                "One-shot count of active network objects by prefab and distance (Debug Mode required).",
                RunInstanceCensus);

            Register(
                "norlazo_dump_locations",
                "Writes the live NORLAZO/Valheim location catalog to the NORLAZO diagnostics folder.",
                DumpLocations);

            Register(
                "norlazo_tutorial",
                "Shows/replays a NORLAZO station tutorial. Usage: norlazo_tutorial <prefabId>.",
                ShowStationTutorial);

            Register(
                "norlazo_tutorial_reset",
                "Resets NORLAZO station tutorial seen-state for the current character.",
                ResetStationTutorials);

            // IsAvailable is read only here, so the upgrade commands exist only if Upgrade World
            // was detected when registration ran. Detection after that adds nothing until Reset
            // and a new registration.
            if (UpgradeWorldIntegrationService.IsAvailable)
            {
                RegisterUpgradeCommands();
                RegisterLegacyUpgradeAliases();
            }

            // Set last, so the flag is true only once every Register call above has run.
            _registered = true;
        }

        internal static void Reset()
        {
            // Clearing both flags lets the next RegisterTerminalCommands call register every
            // command again and rerun Initialize.
            _registered = false;
            _initialized = false;
            UpgradeWorldIntegrationService.Reset();
            ForgeAdminModeService.Reset();
        }

        private static void RegisterUpgradeCommands()
        {
            // Each upgrade command only queues an operation for Upgrade World, passing the calling
            // terminal as context.
            Register(
                "norlazo_vegetation_add",
                "Prepares Upgrade World to add NORLAZO custom vegetation; does not run start.",
                args => UpgradeWorldIntegrationService.Queue(
                    args.Context,
                    NorlazoWorldUpgradeOperation.VegetationAdd));

            Register(
                "norlazo_vegetation_reset",
                "Prepares Upgrade World to reset vanilla vegetation edited by NORLAZO; does not run start.",
                args => UpgradeWorldIntegrationService.Queue(
                    args.Context,
                    NorlazoWorldUpgradeOperation.VegetationReset));

            Register(
                "norlazo_locations_add",
                "Prepares Upgrade World to add NORLAZO/new locations; does not run start.",
                args => UpgradeWorldIntegrationService.Queue(
                    args.Context,
                    NorlazoWorldUpgradeOperation.LocationsAdd));

            Register(
                "norlazo_locations_reset",
                "Prepares Upgrade World to reset vanilla locations edited by NORLAZO; does not run start.",
                args => UpgradeWorldIntegrationService.Queue(
                    args.Context,
                    NorlazoWorldUpgradeOperation.LocationsReset));
        }

        /// <summary>
        /// Old names are kept callable. BrivovelAmazingNature_vegetation_update maps to
        /// VegetationReset, and BrivovelAmazingNature_locations maps to LocationsReset, not
        /// LocationsAdd.
        /// </summary>
        private static void RegisterLegacyUpgradeAliases()
        {
            Register(
                "BrivovelAmazingNature_vegetation_add",
                "Legacy NORLAZO alias for norlazo_vegetation_add; does not run start.",
                args => UpgradeWorldIntegrationService.Queue(
                    args.Context,
                    NorlazoWorldUpgradeOperation.VegetationAdd));

            Register(
                "BrivovelAmazingNature_vegetation_update",
                "Legacy NORLAZO alias for norlazo_vegetation_reset; does not run start.",
                args => UpgradeWorldIntegrationService.Queue(
                    args.Context,
                    NorlazoWorldUpgradeOperation.VegetationReset));

            Register(
                "BrivovelAmazingNature_locations",
                "Legacy NORLAZO alias for norlazo_locations_reset; does not run start.",
                args => UpgradeWorldIntegrationService.Queue(
                    args.Context,
                    NorlazoWorldUpgradeOperation.LocationsReset));
        }

        /// <summary>
        /// The upgrade command names are appended only while IsAvailable is true when help is
        /// shown. Neither the legacy aliases, norlazo_forge_test_chance nor norlazo_help itself is
        /// listed.
        /// </summary>
        private static void ShowHelp(Terminal.ConsoleEventArgs args)
        {
            Print(
                args.Context,
                "[NORLAZO] Commands: norlazo_yggdrasil_tp, norlazo_status, norlazo_diag, norlazo_weather, norlazo_bake_alchemy_icons, norlazo_bake_icon <prefabId>, norlazo_design_audit, norlazo_validate_release, norlazo_dump_locations, norlazo_perf_snapshot, norlazo_diag_staticrock, norlazo_instance_census, norlazo_tutorial <prefabId>, norlazo_tutorial_reset, norlazo_forge_always_success on|off|status" +
                (
                    UpgradeWorldIntegrationService.IsAvailable
                        ? ", norlazo_vegetation_add, norlazo_vegetation_reset, norlazo_locations_add, norlazo_locations_reset"
                        : string.Empty));
        }

        /// <summary>
        /// Options are compared case-insensitively, so "ON" and "Status" work too.
        /// </summary>
        private static void ForgeAlwaysSuccess(Terminal.ConsoleEventArgs args)
        {
            // No argument or "status" reports the flag without any permission check. Any other
            // value must pass CanUseTestCommand first, so an unknown option from a player without
            // devcommands gets the devcommands message, not the usage line.
            string option = GetFirstArgument(args);
            if (string.IsNullOrEmpty(option) ||
                string.Equals(option, "status", System.StringComparison.OrdinalIgnoreCase))
            {
                Print(args.Context, ForgeAdminModeService.AlwaysSucceed
                    ? "[NORLAZO] Admin Forge guaranteed outcome: ON (100%)."
                    : "[NORLAZO] Admin Forge guaranteed outcome: OFF (configured RNG; material bypass remains available).");
                return;
            }

            if (!ForgeAdminModeService.CanUseTestCommand())
            {
                Print(args.Context, "[NORLAZO] Local devcommands are required.");
                return;
            }

            if (string.Equals(option, "on", System.StringComparison.OrdinalIgnoreCase))
                ForgeAdminModeService.SetAlwaysSucceed(true);
            else if (string.Equals(option, "off", System.StringComparison.OrdinalIgnoreCase))
                ForgeAdminModeService.SetAlwaysSucceed(false);
            else
            {
                Print(args.Context, "[NORLAZO] Usage: norlazo_forge_always_success on|off|status");
                return;
            }

            // After a change the shared status line is printed. For example, "on" sets the flag
            // true and prints the "Forge RNG guarantee ON" line.
            ForgeAlwaysSuccessStatus(args.Context);
        }

        private static void ForgeTestChance(Terminal.ConsoleEventArgs args)
        {
            string option = GetFirstArgument(args);
            if (string.IsNullOrEmpty(option) ||
                string.Equals(option, "status", System.StringComparison.OrdinalIgnoreCase))
            {
                // The legacy alias reports through ForgeAlwaysSuccessStatus, whose wording differs
                // from the status text of norlazo_forge_always_success.
                ForgeAlwaysSuccessStatus(args.Context);
                return;
            }

            if (!ForgeAdminModeService.CanUseTestCommand())
            {
                Print(args.Context, "[NORLAZO] Local devcommands are required.");
                return;
            }

            // Legacy semantics are opposite to the new name: OFF means guarantee success.
            if (string.Equals(option, "on", System.StringComparison.OrdinalIgnoreCase))
                ForgeAdminModeService.SetAlwaysSucceed(false);
            else if (string.Equals(option, "off", System.StringComparison.OrdinalIgnoreCase))
                ForgeAdminModeService.SetAlwaysSucceed(true);
            else
            {
                Print(args.Context, "[NORLAZO] Usage: norlazo_forge_test_chance on|off|status (legacy alias)");
                return;
            }

            // Trace: "norlazo_forge_test_chance off" calls SetAlwaysSucceed(true), so this prints
            // the guarantee-ON line.
            ForgeAlwaysSuccessStatus(args.Context);
        }

        private static void ForgeAlwaysSuccessStatus(Terminal context)
        {
            // Reads AlwaysSucceed after any change, so the line reflects the value the service now
            // reports.
            Print(context, ForgeAdminModeService.AlwaysSucceed
                ? "[NORLAZO] Forge RNG guarantee ON: all authorized debug/admin transactions succeed."
                : "[NORLAZO] Forge RNG guarantee OFF: configured chance applies; admins can still bypass material costs.");
        }

        private static void ShowStatus(Terminal.ConsoleEventArgs args)
        {
            // Each readiness value is evaluated when the command runs. ZNetScene counts as ready
            // only when both the instance and its m_prefabs are non-null.
            string objectDb =
                Launch.IsObjectDBValid()
                    ? "ready"
                    : "not ready";

            string znetScene =
                ZNetScene.instance != null &&
                ZNetScene.instance.m_prefabs != null
                    ? "ready"
                    : "not ready";

            string zoneSystem =
                ZoneSystem.instance != null
                    ? "ready"
                    : "not ready";

            // Read now, so this can differ from the value seen when the upgrade commands were
            // registered.
            string upgradeWorld =
                UpgradeWorldIntegrationService.IsAvailable
                    ? "detected"
                    : "not installed";

            // Only FullDiagnosticsEnabled is reported here; the extended setting is not shown.
            string diagnostics =
                UnboundConfig.FullDiagnosticsEnabled
                    ? "enabled"
                    : "disabled";

            // All parts are joined into one line separated by " | " and ending with a period, e.g.
            // "... | ObjectDB=ready | ZNetScene=not ready | ...".
            Print(
                args.Context,
                "[NORLAZO] " +
                RuntimeBuildIdentity.Describe() +
                " | ObjectDB=" + objectDb +
                " | ZNetScene=" + znetScene +
                " | ZoneSystem=" + zoneSystem +
                " | UpgradeWorld=" + upgradeWorld +
                " | Diagnostics=" + diagnostics +
                " | TooltipOwner=" + TooltipCompatibility.DescribePresentationOwner() +
                " | " + ServerSyncBridge.GetDiagnosticSummary() +
                " | " + HarmonyPatchHealthService.GetDiagnosticSummary() +
                " | Notifications=" + UnlockNotificationService.GetDiagnosticSummary() +
                ".");
        }

        private static void BakeAlchemyIcons(Terminal.ConsoleEventArgs args)
        {
            string message;
            // The service's message is printed whether or not the bake started; the follow-up hint
            // appears only when TryStartManual returns true.
            bool started = AlchemyIconDeveloperTool.TryStartManual(Launch.Instance, out message);
            Print(args.Context, "[NORLAZO] " + message);

            if (started)
                Print(args.Context, "[NORLAZO] Keep the client running until the log reports [AlchemyIconBaker] PASS or FAIL.");
        }

        private static void BakeSinglePrefabIcon(Terminal.ConsoleEventArgs args)
        {
            // prefabId is passed on as-is, and is null when no argument was typed; TryStartSingle
            // reports the outcome through its message.
            string prefabId = GetFirstArgument(args);
            string message;
            bool started = AlchemyIconDeveloperTool.TryStartSingle(Launch.Instance, prefabId, out message);
            Print(args.Context, "[NORLAZO] " + message);

            if (started)
                Print(args.Context, "[NORLAZO] The PNG export runs once on the client; see [PrefabIconBaker] PASS/FAIL in the log.");
        }

        private static void RunWeatherReport(Terminal.ConsoleEventArgs args)
        {
            // The weather, diag, StaticRock, performance and census commands are gated on
            // FullDiagnosticsEnabled; the design audit and the location dump check
            // ExtendedDiagnosticsEnabled instead.
            if (!UnboundConfig.FullDiagnosticsEnabled)
            {
                Print(args.Context, "[NORLAZO] Weather report requires '90 - Diagnostics / Debug Mode'.");
                return;
            }

            string path;
            // A false result means no report path is shown, and the message points to EnvMan
            // readiness and the debug log.
            bool written = EnvironmentCatalogDiagnosticService.Write(out path);
            Print(args.Context, written
                ? "[NORLAZO] Live EnvMan weather report written to " + path + "."
                : "[NORLAZO] Weather report unavailable; EnvMan may not be initialized. See the debug log.");
        }

        private static void RunDiagnostics(Terminal.ConsoleEventArgs args)
        {
            if (!UnboundConfig.FullDiagnosticsEnabled)
            {
                Print(args.Context, "[NORLAZO] Diagnostics are disabled. Enable '90 - Diagnostics / Debug Mode' first.");
                return;
            }

            // The "norlazo_diag" string is passed to RunManual, and false covers both "not ready" and
            // "audit error".
            bool ran = DiagnosticsCoordinator.RunManual("norlazo_diag");
            // The success message names the report directory, DiagnosticReportPaths.DirectoryPath,
            // not a specific file.
            Print(
                args.Context,
                ran
                    ? "[NORLAZO] Diagnostic completed. Reports were written to " + DiagnosticReportPaths.DirectoryPath +
                      "; see the BepInEx log for additional details."
                    : "[NORLAZO] Diagnostic did not complete. ObjectDB/ZNetScene may not be ready or the content audit reported an error; check the BepInEx log.");
        }


        private static void RunDesignAudit(Terminal.ConsoleEventArgs args)
        {
            if (!UnboundConfig.ExtendedDiagnosticsEnabled)
            {
                Print(args.Context, "[NORLAZO] Design audit requires both 'Debug Mode' and 'Extended Diagnostics'.");
                return;
            }

            // Both instances are read once into locals, so the null checks and the Write call see
            // the same objects.
            ObjectDB objectDb = ObjectDB.instance;
            ZNetScene scene = ZNetScene.instance;
            // The && short-circuits, so DesignAuditExportService.Write is never called while
            // ObjectDB or ZNetScene is missing. A missing instance and a failed write produce the
            // same message.
            bool wrote = objectDb != null && scene != null &&
                DesignAuditExportService.Write(objectDb, scene);

            Print(args.Context, wrote
                ? "[NORLAZO] Design audit exported to " + DiagnosticReportPaths.DirectoryPath + "."
                : "[NORLAZO] Design audit failed or ObjectDB/ZNetScene are not ready; check the BepInEx log.");
        }

        /// <summary>
        /// No config gate is checked; the release gate runs whenever the command is typed.
        /// </summary>
        private static void RunReleaseValidation(Terminal.ConsoleEventArgs args)
        {
            string message;
            // Run's return value is not used; the message it outputs is printed whatever the
            // outcome.
            ReleaseValidationService.Run(out message);
            Print(args.Context, message);
        }

        private static void DumpLocations(Terminal.ConsoleEventArgs args)
        {
            if (!UnboundConfig.ExtendedDiagnosticsEnabled)
            {
                Print(args.Context, "[NORLAZO] Location dump requires both 'Debug Mode' and 'Extended Diagnostics'.");
                return;
            }

            // A false result prints one message that covers both a failed dump and ZoneSystem not
            // being ready.
            bool dumped = LocationDebugDumpService.DumpCurrent();
            Print(args.Context, dumped
                ? "[NORLAZO] Location dump written to " + DiagnosticReportPaths.DirectoryPath + "."
                : "[NORLAZO] Location dump failed or ZoneSystem is not ready.");
        }

        private static void DiagnoseStaticRock(Terminal.ConsoleEventArgs args)
        {
            if (!UnboundConfig.FullDiagnosticsEnabled)
            {
                Print(args.Context,
                    "[NORLAZO] StaticRock diagnostic requires '90 - Diagnostics / Debug Mode'.");
                return;
            }

            string path;
            // The out path is used only in the success message.
            bool ready = ShaderReplacment.WriteStaticRockRuntimeReport(out path);
            Print(
                args.Context,
                ready
                    ? "[NORLAZO] StaticRock material report written to " + path + "."
                    : "[NORLAZO] StaticRock material report failed; check the log.");
        }

        private static void RunPerformanceSnapshot(Terminal.ConsoleEventArgs args)
        {
            if (!UnboundConfig.FullDiagnosticsEnabled)
            {
                Print(args.Context, "[NORLAZO] Performance snapshot requires '90 - Diagnostics / Debug Mode'.");
                return;
            }

            string path;
            // The literal command name goes to Write along with the out path; the path is shown
            // only on success.
            bool ready = RuntimePerformanceSnapshotService.Write("norlazo_perf_snapshot", out path);
            Print(args.Context, ready
                ? "[NORLAZO] Performance snapshot written to " + path + "."
                : "[NORLAZO] Performance snapshot failed; check the warning log.");
        }

        private static void RunInstanceCensus(Terminal.ConsoleEventArgs args)
        {
            if (!UnboundConfig.FullDiagnosticsEnabled)
            {
                Print(args.Context, "[NORLAZO] Instance census requires '90 - Diagnostics / Debug Mode'.");
                return;
            }

            string path;
            // Write reports through the out path, and the path appears only in the success
            // message.
            bool written = SceneInstanceCensusService.Write(out path);
            Print(args.Context, written
                ? "[NORLAZO] One-shot network instance census written to " + path + "."
                : "[NORLAZO] Instance census failed; check the warning log.");
        }

        private static void ShowStationTutorial(Terminal.ConsoleEventArgs args)
        {
            string prefabId = GetFirstArgument(args);
            // A missing or empty argument stops here with the usage line, so ShowForStation never
            // receives a null or empty id.
            if (string.IsNullOrEmpty(prefabId))
            {
                Print(args.Context, "[NORLAZO] Usage: norlazo_tutorial <stationPrefabId>");
                return;
            }

            // A false result is reported as no supported tutorial for that id.
            bool shown = StationTutorialService.ShowForStation(prefabId, true);
            Print(
                args.Context,
                shown
                    ? "[NORLAZO] Requested station tutorial for " + prefabId + "."
                    : "[NORLAZO] No supported conversion-station tutorial is available for " + prefabId + "." );
        }

        private static void ResetStationTutorials(Terminal.ConsoleEventArgs args)
        {
            // The returned count is printed as-is, so 0 is reported when nothing was reset.
            int removed = StationTutorialService.ResetSeenForLocalPlayer();
            Print(args.Context, "[NORLAZO] Reset " + removed + " NORLAZO station tutorial seen flags for this character.");
        }

        private static string GetFirstArgument(Terminal.ConsoleEventArgs args)
        {
            // Args[0] holds the command word, so the first user argument is at index 1. For
            // example, "norlazo_tutorial piece_x" returns "piece_x", while "norlazo_tutorial"
            // alone returns null.
            return args != null && args.Length > 1 && args.Args != null
                ? args.Args[1]
                : null;
        }

        /// <summary>
        /// The callback receives the ConsoleEventArgs on each invocation; handlers read
        /// args.Context for output and Args for parameters.
        /// </summary>
        private static void Register(
            string name,
            string description,
            Terminal.ConsoleEvent callback)
        {
            // The command object is built and discarded with no reference kept. Apart from name,
            // description and callback, every argument is fixed: each flag false and one null.
            new Terminal.ConsoleCommand(
                name,
                description,
                callback,
                false,
                false,
                false,
                false,
                false,
                false,
                null,
                false,
                false,
                false);
        }

        private static void Print(
            Terminal context,
            string message)
        {
            // A null terminal context skips the on-screen line, but the message is still logged
            // under the "Command" tag, so every result reaches the diagnostic log.
            if (context != null)
                context.AddString(message);

            ModLog.DiagnosticInfo("Command", message);
        }
    }
}
