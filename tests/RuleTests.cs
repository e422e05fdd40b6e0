/*
 * The rules the jobs rest on, with the examples in their comments: the save's text form, how won
 * runs are paid and banked souls spent, and how the ward rows sum and are capped.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PoVPlus.Pantheon.Tests
{
    public sealed class RuleTests
    {
        /// <summary>
        /// Builds a row with only Stat set, which is all WardMath reads.
        /// </summary>
        private static Row Ward(string stat) { return new Row { Stat = stat }; }

        [Fact]
        public void SaveDataReadsItsTextFormAndWritesItBack()
        {
            SaveData d = SaveData.Parse("v1;g=thor:2,idun:1;b=3,0;r=a|b");
            Assert.Equal(new Dictionary<string, int> { { "thor", 2 }, { "idun", 1 } }, d.Tiers);
            Assert.Equal(new[] { 3, 0 }, d.Bank);
            Assert.Equal(new[] { "a", "b" }, d.Runs);
            Assert.Equal("v1;g=thor:2,idun:1;b=3,0;r=a|b", d.ToString());

            // An unknown version "v2" yields empty data.
            Assert.Equal("v1;g=;b=;r=", SaveData.Parse("v2;g=thor:2").ToString());
            // Bad entries are dropped one by one: "thor:x", an empty name, a negative tier, " 2"
            // with a space, the bank's -2 and " 3", the "junk" section and an empty run id; only
            // tyr:1, bank 1 and run c remain.
            Assert.Equal("v1;g=tyr:1;b=1;r=c", SaveData.Parse("v1;g=thor:x,:3,hel:-1,odin: 2,tyr:1;b=1,-2, 3;junk;r=|c").ToString());
        }

        [Fact]
        public void SaveDataWritesOnlyWhatItCanReadAndTheNewestRuns()
        {
            var d = new SaveData();
            d.Tiers["a;b"] = 1; d.Tiers["ok"] = 2; d.Tiers["neg"] = -1;
            d.Bank.AddRange(new[] { -1, 4 });
            d.Runs.AddRange(Enumerable.Range(0, 70).Select(i => "r" + i));
            d.Runs.Add("x|y");

            // Names holding ';', negative tiers, negative souls and run ids holding '|' are not
            // written; of the 70 plain runs only the newest 64, r6 to r69, come back.
            SaveData back = SaveData.Parse(d.ToString());
            Assert.Equal(new Dictionary<string, int> { { "ok", 2 } }, back.Tiers);
            Assert.Equal(new[] { 4 }, back.Bank);
            Assert.Equal(Enumerable.Range(6, 64).Select(i => "r" + i), back.Runs);
        }

        [Fact]
        public void PayRaisesTheHeldMajorThenTheMinorElseBanks()
        {
            God thor = Gods.Get("thor"), idun = Gods.Get("idun");
            SaveData d = SaveData.Parse("v1;g=thor:1");
            // Thor is at 1, so a level-1 payment raises Idun to 1; a level-2 one raises Thor to 2;
            // with no major held the 4 goes to the bank.
            Assert.Equal("idun", SoulRules.Pay(d, 1, thor, idun));
            Assert.Equal("thor", SoulRules.Pay(d, 2, thor, idun));
            Assert.Null(SoulRules.Pay(d, 4, null, idun));
            Assert.Equal("v1;g=thor:2,idun:1;b=4;r=", d.ToString());
        }

        [Fact]
        public void SpendBankTakesTheSmallestSoulThatMeetsEachNeedUntilNoneFits()
        {
            SaveData d = SaveData.Parse("v1;b=4,0,2,1");
            // From bank 4, 0, 2, 1 Thor spends 4, 0 and 2 and reaches tier 3, leaving the 1; Eir
            // spends nothing from a bank of 2.
            Assert.Equal(3, SoulRules.SpendBank(d, Gods.Get("thor")));
            Assert.Equal("v1;g=thor:3;b=1;r=", d.ToString());
            Assert.Equal(0, SoulRules.SpendBank(SaveData.Parse("v1;b=2"), Gods.Get("eir")));
        }

        [Fact]
        public void WardMathSumsEachWardAndCapsOnlyTheReduction()
        {
            float red, speed;
            // A crowd of 5 gives 0.05 reduction and 0.05 speed; a crowd of 12 gives 0.08 speed.
            WardMath.Compute(new[] { Ward("ward:crowd") }, 5, 0f, 0, out red, out speed);
            Assert.Equal(0.05f, red, 5);
            Assert.Equal(0.05f, speed, 5);
            WardMath.Compute(new[] { Ward("ward:crowd") }, 12, 0f, 0, out red, out speed);
            Assert.Equal(0.08f, speed, 5);
            // Still and regen with 2.7 sum to 0.06, the null row skipped; hits with 9 give 0.05;
            // duel with 2 foes gives nothing.
            WardMath.Compute(new[] { Ward("ward:still"), Ward("ward:regen"), null }, 0, 2.7f, 0, out red, out speed);
            Assert.Equal(0.06f, red, 5);
            WardMath.Compute(new[] { Ward("ward:hits") }, 0, 0f, 9, out red, out speed);
            Assert.Equal(0.05f, red, 5);
            WardMath.Compute(new[] { Ward("ward:duel") }, 2, 0f, 0, out red, out speed);
            Assert.Equal(0f, red);
            // Duel, still and crowd with one foe exceed the cap, so the reduction equals Cap while
            // speed stays 0.01 uncapped.
            WardMath.Compute(new[] { Ward("ward:duel"), Ward("ward:still"), Ward("ward:crowd") }, 1, 5f, 0, out red, out speed);
            Assert.Equal(WardMath.Cap, red);
            Assert.Equal(0.01f, speed, 5);
        }
    }
}
