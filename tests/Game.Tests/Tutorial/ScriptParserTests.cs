using System;
using System.Collections.Generic;
using System.Globalization;
using BNFScript;
using UnityEngine;
using Xunit;

namespace Tests.Tutorial
{
    public class ScriptParserTests : GameTest
    {
        static List<Command> Parse(string text)
        {
            return TutorialManager.Instance.Tokenizer(text);
        }

        // Runs each command once; true when all finished.
        static bool RunOnce(string text)
        {
            bool finished = true;
            foreach (Command command in Parse(text))
            {
                finished &= command.Run(UnityHost.FrameTime);
            }
            return finished;
        }

        [Fact]
        public void EachCommandTakesItsArgumentsFromTheWordsAfterItsName()
        {
            LaunchToMainMenu();
            // One command a line, blank lines dropped, words split on spaces and tabs.
            Assert.Equal(3, Parse("set_time_scale 0.5\r\n\nset_marker m\t-10,2.5\nwait  until 1").Count);

            Assert.True(RunOnce("set_time_scale 0.5"));
            Assert.Equal(0.5f, Time.timeScale);
            // A marker is relative to the end of the laid-out sections.
            float offset = SectionSpawner.Instance.GetOffsetX();
            Assert.True(RunOnce("set_marker m -10,2.5"));
            Assert.Equal(new Vector2(offset - 10f, 2.5f), Game.Instance.GetMarker("m"));

            Assert.True(RunOnce("show_ui TutorialPopup\nui_command text FB_SHARE_MESSAGE_RESULT 42 extra"));
            Assert.Contains("I just ran 42 m.", Screen());
            Assert.True(RunOnce("ui_command text TUTORIAL_CAGE"));
            Assert.Contains("Break the cage", Screen());
            Assert.True(RunOnce("hide_ui"));
            Run("frames 1");
            Assert.DoesNotContain("Break the cage", Screen());

            // Waits: real seconds, the named user action (then cleared), the distance to a marker; another kind ends at once.
            Command until = Parse("wait until 1")[0];
            Assert.False(until.Run(0));
            Run("seconds 0.9");
            Assert.False(until.Run(0));
            Run("seconds 0.2");
            Assert.True(until.Run(0));
            Command action = Parse("wait action dash")[0];
            Game.Instance.SetUserAction("jump");
            Assert.False(action.Run(0));
            Game.Instance.SetUserAction("dash");
            Assert.True(action.Run(0));
            Assert.Equal(string.Empty, Game.Instance.GetUserAction());
            // With no player, the position measured is the origin shifted left by 3.
            RunOnce(string.Format(CultureInfo.InvariantCulture, "set_marker near {0},0", -3f - offset));
            Assert.True(RunOnce("wait marker_range near 0"));
            RunOnce(string.Format(CultureInfo.InvariantCulture, "set_marker far {0},0", 2f - offset));
            Assert.False(RunOnce("wait marker_range far 4.9"));
            Assert.True(RunOnce("wait marker_range far 5"));
            Assert.True(RunOnce("wait forever"));
            Assert.DoesNotContain("Exception", Errors.ToString());
        }

        [Fact]
        public void AMissingOrMalformedArgumentFailsAndAnUnknownCommandIsLoggedAndSkipped()
        {
            new TutorialManager();
            Assert.Throws<IndexOutOfRangeException>(() => Parse("call"));
            Assert.Throws<IndexOutOfRangeException>(() => Parse("wait until"));
            Assert.Throws<IndexOutOfRangeException>(() => Parse("spawn_section"));
            Assert.Throws<FormatException>(() => Parse("set_time_scale fast"));
            // A space after the comma splits the position in two words.
            Assert.Throws<FormatException>(() => Parse("set_marker m 1, 2"));
            Assert.Throws<FormatException>(() => Parse("enable_step_by_step yes"));
            Assert.IsType<EnableStepByStepCommand>(Assert.Single(Parse("enable_step_by_step FALSE")));
            // Key names are checked only when the command runs.
            Assert.Throws<KeyNotFoundException>(() => Parse("lock_key left")[0].Run(0));
            Assert.Throws<KeyNotFoundException>(() => Parse("unlock_key up")[0].Run(0));

            Assert.IsType<HideUICommand>(Assert.Single(Parse("jump now\nhide_ui")));
            Assert.Contains("wrong syntax cmd : jump now", Errors.ToString());
        }
    }
}
