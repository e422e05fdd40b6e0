/*
 * Turns won Halls runs into god tiers in the save. A run raises one held god by one tier when its
 * tier meets that god's next need; otherwise it is banked for SpendBank to spend later.
 */
using UnityEngine;

namespace PoVPlus.Pantheon
{
    // How won Halls runs raise the held gods' tiers.
    public static class SoulRules
    {
        // A won run raises the held major if it can, else the held minor. If neither can use it, the run's tier
        // is banked for later.
        //
        // Returns the id of the god that was raised, or null.
        public static string Pay(SaveData d, int hallsTier, God heldMajor, God heldMinor)
        {
            // A null god fails TryRaise, so with nothing held the run is banked. Example: thor at
            // tier 1 needs 2, so a tier 1 run skips him and raises idun at tier 0, whose need is
            // 1.
            if (TryRaise(d, hallsTier, heldMajor)) return heldMajor.Id;
            if (TryRaise(d, hallsTier, heldMinor)) return heldMinor.Id;
            d.Bank.Add(hallsTier);
            return null;
        }

        public static int SpendBank(SaveData d, God g)
        {
            int raised = 0;
            while (true)
            {
                int need;
                if (!NextNeed(d, g, out need)) return raised;
                int take = -1;
                for (int i = 0; i < d.Bank.Count; i++)
                    if (d.Bank[i] >= need && (take < 0 || d.Bank[i] < d.Bank[take])) take = i;
                if (take < 0) return raised;
                d.Bank.RemoveAt(take);
                d.Tiers[g.Id] = Current(d, g) + 1;
                raised++;
            }
        }

        private static bool TryRaise(SaveData d, int hallsTier, God g)
        {
            int need;
            if (!NextNeed(d, g, out need) || hallsTier < need) return false;
            d.Tiers[g.Id] = Current(d, g) + 1;
            return true;
        }

        private static int Current(SaveData d, God g)
        {
            int t;
            return d.Tiers.TryGetValue(g.Id, out t) ? t : 0;
        }

        private static bool NextNeed(SaveData d, God g, out int need)
        {
            need = 0;
            if (g == null || g.Tiers == null || g.Needs == null) return false;
            int next = Current(d, g) + 1;
            // The second bound also stops when Needs runs out before Tiers does.
            if (next >= g.Tiers.Length || next - 1 >= g.Needs.Length) return false;
            need = g.Needs[next - 1];
            return true;
        }
    }
}
