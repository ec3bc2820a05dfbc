/*
 * Builds compact pipe-separated text messages for diagnostic events, and saves each one with a UTC
 * timestamp, the install id and a DiagnosticType.
 */
using System;
using System.Collections.Generic;
using Observatory.Setup;

namespace ObservatoryLib
{
    public static class IDiagnosticCacheExtensions
    {
        public static void SaveSyncableException(this IDiagnosticCache d, SyncableException e)
        {
            var msg = e.Syncable.GetType().Name + "|" + e.Message;
            if (e.SyncableStackTrace != null)
                msg += "|" + e.SyncableStackTrace.ToString();
            // Shortens the text by turning each namespace occurrence into OLib and each stack
            // frame prefix into @.
            msg = msg.Replace("ObservatoryLib", "OLib");
            msg = msg.Replace("   at ", "@");
            d.Save(new DiagnosticEvent(DateTime.UtcNow, d.InstallId(), DiagnosticType.SyncableException, msg));
        }

        public static void SaveCompositionUsage(this IDiagnosticCache d, List<IPlotSyncBase> syncs)
        {
            // The message is the count followed by each sync's baton name, e.g. two syncs named A
            // and null give "2|A|NULL".
            var msg = syncs.Count.ToString();
            foreach (var sync in syncs)
            {
                if (sync == null)
                    msg += "|NULL";
                else
                    msg += "|" + sync.Baton.Name;
            }
            d.Save(new DiagnosticEvent(DateTime.UtcNow, d.InstallId(), DiagnosticType.CompositionUsage, msg));
        }

        public static void SaveRenderException(this IDiagnosticCache d, string message)
        {
            d.Save(new DiagnosticEvent(DateTime.UtcNow, d.InstallId(), DiagnosticType.RendererException, message));
        }

        public static string InstallId(this IDiagnosticCache d)
        {
            return "NA";
        }
    }
}
