using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests.Runs
{
    // The rules a run rests on, each in the game started as for RunTests.
    public class RunRuleTests : GameTest
    {
        public RunRuleTests()
        {
            RunTests.StartOnTheMainMenu();
        }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        static Player ThePlayer { get { return Field<Player>(Game.Instance, "player"); } }

        static SectionGenerator Generator(string name)
        {
            SectionGenerator generator = SectionGenerator.Create(Resources.Load<SectionGeneratorDef>("SectionGenerators/" + name));
            generator.Reset();
            return generator;
        }

        // The next sections of a generator, running the start callback of each as the section starts.
        static List<string> Sections(SectionGenerator generator, int count, List<bool> cages = null)
        {
            var names = new List<string>();
            for (int i = 0; i < count; i++)
            {
                Action start;
                names.Add(generator.Next(out start));
                if (cages != null && names.Last().StartsWith("C_"))
                {
                    start();
                    cages.Add(Field<bool>(ObjectSpawner.Instance, "enableCage"));
                }
            }
            return names;
        }

        [Fact]
        public void TheDatabaseGeneratorFollowsTheDifficultyRowsOfTheDeadCountBand()
        {
            // No deaths: DifficultyByTime1 (difficulty 2, 2, 2 then 3), types of the loop "1,2,1,2", a wow and a
            // portal after each row marked Portal; the first cage is dropped before the cage tutorial.
            SectionGenerator generator = Generator("Main");
            var cages = new List<bool>();
            Assert.Equal(new[] { "C_Medals", "C_Rock", "C_Medals", "W_Bonus", "P_Portal", "C_Hole", "C_Enemy", "C_Hole", "W_Bonus", "P_Portal", "C_Enemy", "C_Hole" },
                Sections(generator, 12, cages));
            Assert.Equal(new[] { false, false, false, true, false, true, false, false }, cages);

            // Three deaths: DifficultyByTime2 (difficulty 3 and a portal from its second row) and the segments
            // that need three deaths.
            Singleton<RunRecord>.Instance.Set(RecordElement.TRY_AGAIN_TIME, 3);
            var seen = new HashSet<string>();
            for (int i = 0; i < 50 && !seen.Contains("C_BigEnemy"); i++)
            {
                generator.Reset();
                List<string> names = Sections(generator, 6);
                Assert.Contains(names[0], new[] { "C_Medals", "C_Rock" });
                Assert.Contains(names[1], new[] { "C_Enemy", "C_Hole", "C_BigEnemy" });
                Assert.Equal(new[] { "W_Bonus", "P_Portal" }, names.Skip(2).Take(2));
                seen.UnionWith(names);
            }
            Assert.Contains("C_BigEnemy", seen);
        }

        [Fact]
        public void TwoCagesAreNeverAliveAtOnce()
        {
            // A cage spawns when its left edge comes within 5 units of the screen's right and goes once its right
            // edge is 10 units behind the screen's left (ObjectSpawner.CheckSpawn, CheckUnspawn), so the next cage
            // must start more than the screen's width and 15 units after it ends.
            float lifetime = Game.Instance.GetScreenRight() - Game.Instance.GetScreenLeft() + 15f;
            Singleton<RunRecord>.Instance.Set(RecordElement.TRY_AGAIN_TIME, 3);
            SectionSpawner.Instance.SetSyncMode(true);
            for (int run = 0; run < 10; run++)
            {
                SectionSpawner.Instance.Reset();
                ObjectSpawner.Instance.Reset();
                SectionSpawner.Instance.SetSpawnOffset(10000f);
                for (int i = 0; i < 30; i++)
                {
                    SectionSpawner.Instance.Run();
                }
                var cages = Field<System.Collections.IEnumerable>(ObjectSpawner.Instance, "preSpawnDataList").Cast<object>()
                    .Where(d => (string)d.GetType().GetField("name").GetValue(d) == "Cage")
                    .Select(d => new[] { "minBound", "maxBound" }.Select(b => ((Vector2)d.GetType().GetField(b).GetValue(d)).x).ToArray()).ToList();
                Assert.True(cages.Count > 1);
                for (int i = 1; i < cages.Count; i++)
                {
                    Assert.True(cages[i][0] - cages[i - 1][1] > lifetime, "cages at " + cages[i - 1][0] + " and " + cages[i][0]);
                }
            }
        }

        [Fact]
        public void TheSequenceAndRandomGeneratorsGiveTheirListedSections()
        {
            SectionGenerator intro = Generator("Intro");
            Assert.Equal(new[] { "Intro_01", "Intro_02", null }, Sections(intro, 3));
            intro.Reset();
            Assert.Equal("Intro_01", Sections(intro, 1)[0]);

            List<string> mixed = Sections(Generator("Mixed"), 60);
            Assert.Equal(new[] { "C_Enemy", "C_Hole", "C_Medals", "C_Rock" }, mixed.Distinct().OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void AnUnspawnedObjectIsReusedNotCreatedAgain()
        {
            Vector2 ahead = new Vector2(Game.Instance.GetPlayerPosition().x + 30f, 0f);
            LevelObject first = ObjectSpawner.Instance.SpawnLevelObject("Teleporter", ahead);
            GameObject firstObject = first.GetGameObject();
            LevelObject second = ObjectSpawner.Instance.SpawnLevelObject("Teleporter", ahead);
            GameObject secondObject = second.GetGameObject();
            Assert.NotSame(firstObject, secondObject);

            // Both unspawned: the next one is one of them, taken back out of the pool.
            first.MarkUnspawn();
            second.MarkUnspawn();
            Run("frames 1");
            int created = ObjectSpawner.Instance.GetPrefab("Teleporter", "LevelObjects/Prefabs", false).pool.GetNumCreated();
            LevelObject again = ObjectSpawner.Instance.SpawnLevelObject("Teleporter", ahead);
            Assert.Contains(again.GetGameObject(), new[] { firstObject, secondObject });
            Assert.Equal(created, ObjectSpawner.Instance.GetPrefab("Teleporter", "LevelObjects/Prefabs", false).pool.GetNumCreated());
        }

        static int Spawned(string name)
        {
            return ObjectSpawner.Instance.GetStaticLevelObjectList().Concat(ObjectSpawner.Instance.GetDynamicLevelObjectList())
                .Count(o => o.GetGameObject() != null && o.GetGameObject().name == name);
        }

        // What one kill of the enemy spawns: medals, big medals, power-ups.
        static int[] Kill(string enemy)
        {
            string[] names = { "Energy", "BigEnergy", "AirStrikeCaller", "FrenzyBooster" };
            int[] before = names.Select(Spawned).ToArray();
            Game.Instance.NotifyEnemyKill(new Vector2(Game.Instance.GetPlayerPosition().x + 20f, 1f), enemy);
            return names.Select((n, i) => Spawned(n) - before[i]).ToArray();
        }

        [Fact]
        public void AKillPaysTheRewardBandsOfItsEnemy()
        {
            var bigMedals = new HashSet<int>();
            var powerUps = new HashSet<string>();
            for (int i = 0; i < 40; i++)
            {
                int[] moving = Kill("AduduMoving");
                Assert.InRange(moving[0], 4, 6);
                Assert.Equal(0, moving.Skip(1).Sum());

                // MegaProbe: 2 or 3 big medals and either an air strike or a frenzy.
                int[] mega = Kill("MegaProbe");
                Assert.Equal(0, mega[0]);
                Assert.InRange(mega[1], 2, 3);
                Assert.Equal(1, mega[2] + mega[3]);
                bigMedals.Add(mega[1]);
                powerUps.Add(mega[2] == 1 ? "AirStrike" : "Frenzy");
            }
            Assert.Equal(2, bigMedals.Count);
            Assert.Equal(2, powerUps.Count);
            // An enemy with no row in Database/Objects pays nothing.
            Assert.Equal(0, Kill("Probe").Sum());
        }

        // Steps until the player falls; the height it fell from.
        static float Top()
        {
            float y = Game.Instance.GetPlayerPosition().y;
            for (int i = 0; i < 60 && Game.Instance.GetPlayerPosition().y >= y; i++)
            {
                y = Game.Instance.GetPlayerPosition().y;
                UnityHost.Step();
            }
            return y;
        }

        [Fact]
        public void ATapInTheAirJumpsOnceMoreAndADashNeedsAFullBar()
        {
            Run("press MenuMain.OnPlayPressed");
            RunUntil(() => Game.Instance.GetNormalRunDistance() > 5f && Game.Instance.GetPlayerPosition().y < 0.1f);
            Player player = ThePlayer;
            player.SetDashValue(0f);
            Run("swipe right");
            Assert.False(player.IsDashing());

            // A jump, an air jump at its top that goes higher, then no third.
            Run("tap");
            float top = Top();
            Run("tap");
            float airTop = Top();
            Assert.True(airTop > top + 1f);
            Run("tap");
            Assert.True(Top() < airTop);

            player.SetDashValue(1000f);
            Run("swipe right");
            Assert.True(player.IsDashing());
        }

        [Fact]
        public void AFriendReachesAPlayerWhoKeepsJumpingAtTheTopSpeedOfTheDifficultyRows()
        {
            // The top speed offset of both dead-count bands, held as a run's last row holds it.
            int top = 0;
            foreach (int band in new[] { 0, 1 })
            {
                List<SegmentDifficultRow> rows;
                BadassDatabase.Instance.QueryDifficultyByTime(out rows, band);
                top = Math.Max(top, rows.Max(r => r.Speed));
            }
            Run("press MenuMain.OnPlayPressed");
            RunUntil(() => Game.Instance.GetNormalRunDistance() > 5f && Game.Instance.GetPlayerPosition().y < 0.1f);

            // Cage sections in a row; the player taps every 11 frames (a tap takes 3) until a cage breaks.
            SectionSpawner.Instance.SetOverrideSection("C_Medals", -1);
            int frame = 0;
            Action step = () =>
            {
                Assert.True(frame < 3000);
                Game.Instance.SetPlayerSpeedOffset(top);
                Run(frame++ % 9 == 6 ? "tap" : "frames 1");
            };
            while (!Game.Instance.IsChangingPlayer())
            {
                step();
            }

            // The friend flies in and takes over before the next cage comes and takes it too.
            GameObject friend = Game.Instance.GetNextPlayerGameObject();
            while (Game.Instance.IsChangingPlayer())
            {
                Assert.DoesNotContain(friend, ObjectSpawner.Instance.GetStaticLevelObjectList().Concat(ObjectSpawner.Instance.GetDynamicLevelObjectList())
                    .OfType<Cage>().Select(c => Field<GameObject>(c, "playerGameObject")));
                step();
            }
            Assert.Same(friend, ThePlayer.GetGameObject());
            NoExceptions();
        }

        [Fact]
        public void APlayerWhoFallsIntoAHoleWhileAFriendFliesInGetsTheReviveMenuAndTheResult()
        {
            Run("press MenuMain.OnPlayPressed");
            RunUntil(() => Game.Instance.GetNormalRunDistance() > 5f && Game.Instance.GetPlayerPosition().y < 0.1f);

            // A cage broken far behind, as Cage hands its friend on; the player falls while the friend flies.
            GameObject friend = Game.Instance.GetNextPlayerGameObject();
            friend.SetActive(true);
            Game.Instance.PushPlayer(friend, Game.Instance.GetPlayerPosition() - new Vector2(30f, 0f));
            Run("frames 2");
            Assert.True(Game.Instance.IsChangingPlayer());
            ThePlayer.SetPosition(new Vector2(Game.Instance.GetPlayerPosition().x, -6f));

            // The friend goes back to wait for a later cage; the revive menu's countdown runs out, as in a run left alone.
            WaitForMenu(MenuScene.MenuType.MENU_REVIVE);
            Assert.False(friend.activeSelf);
            Assert.Same(friend, Game.Instance.GetNextPlayerGameObject());
            WaitForMenu(MenuScene.MenuType.MENU_RESULT);
            NoExceptions();
        }

        [Fact]
        public void AnAirStrikeLastsItsListedTimeOnAnIndonesianPhone()
        {
            CultureInfo old = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("id-ID");
            try
            {
                LevelObject caller = ObjectSpawner.Instance.SpawnLevelObject("AirStrikeCaller", Game.Instance.GetPlayerPosition() + Vector2.right * 30f);
                Assert.Equal(3.5f, Field<float>(caller, "boostTime"));
            }
            finally { CultureInfo.CurrentCulture = old; }
        }

        [Fact]
        public void ASlowSwipeRightIsNoJump()
        {
            Run("press MenuMain.OnPlayPressed");
            RunUntil(() => Game.Instance.GetNormalRunDistance() > 5f && Game.Instance.GetPlayerPosition().y < 0.1f);
            // 20 pixels a frame: the swipe's 0.65 cm comes only after the tap's 0.05 s.
            Vector2 finger = new Vector2(540, 960);
            float top = 0f;
            UnityHost.SetTouches(new Touch { phase = TouchPhase.Began, position = finger });
            for (int i = 0; i < 16; i++)
            {
                UnityHost.Step();
                top = Mathf.Max(top, Game.Instance.GetPlayerPosition().y);
                finger.x += 20;
                if (i <= 6)
                    UnityHost.SetTouches(new Touch { phase = i < 6 ? TouchPhase.Moved : TouchPhase.Ended, position = finger });
            }
            Assert.True(top < 0.1f);
        }
    }
}
