/*
 * Turns ward rows and the present situation into a damage reduction and a speed bonus. Only each
 * row's Stat is read, rows with other stats such as ward:regen add nothing, and null rows are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PoVPlus.Pantheon
{
    // The situational wards: how much less damage each ward row gives right now, and for the crowd ward also how
    // much more speed. All reductions together are capped.
    public static class WardMath
    {
        public const float Cap = 0.12f;

        private const int CrowdCap = 8;
        private const float PerEnemy = 0.01f;
        private const int HitsCap = 5;
        private const float PerHit = 0.01f;
        private const float StillCapSeconds = 3f;
        private const float PerSecond = 0.03f;

        public static void Compute(IEnumerable<Row> wardRows, int enemiesNear, float secondsStill, int hitsRecent, out float reduction, out float speed)
        {
            reduction = 0f; speed = 0f;
            if (wardRows == null) return;
            foreach (Row r in wardRows)
            {
                if (r == null) continue;
                switch (r.Stat)
                {
                    case "ward:duel":
                        if (enemiesNear == 1) reduction += 0.06f;
                        break;
                    case "ward:crowd":
                        // Example: 5 enemies give 0.05 to both reduction and speed, and 12 give
                        // 0.08; a negative count counts as 0.
                        float c = Math.Min(Math.Max(enemiesNear, 0), CrowdCap) * PerEnemy;
                        reduction += c; speed += c;
                        break;
                    case "ward:hits":
                        reduction += Math.Min(Math.Max(hitsRecent, 0), HitsCap) * PerHit;
                        break;
                    case "ward:still":
                        // Only whole seconds count: 2.7 s gives 2 × 0.03 = 0.06, and 5 s gives the
                        // 3-second cap of 0.09.
                        reduction += Math.Min((float)Math.Floor(Math.Max(secondsStill, 0f)), StillCapSeconds) * PerSecond;
                        break;
                }
            }
            // Only the reduction is capped: duel 0.06 plus still 0.09 gives 0.15, which is cut to
            // 0.12, while speed stays as summed.
            reduction = Math.Min(reduction, Cap);
        }
    }
}
