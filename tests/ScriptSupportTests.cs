using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.CommonComponents.PyThunk.Units;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;
using CalroVex.Utils.PyThunk.Units;
using TANotificationCenter;
using Xunit;

namespace PyThunk.Tests
{
    public class ScriptSupportTests
    {
        /// <summary>
        /// Prefixes each call with its stream, so one ordered list shows both what was written and
        /// where it went.
        /// </summary>
        class Sink : ITextOutSinkHelper
        {
            public readonly List<string> Got = new List<string>();
            public void StdOutText(string s) => Got.Add("out " + s);
            public void StdErrText(string s) => Got.Add("err " + s);
            public void FlushStream() => Got.Add("flush");
        }

        // J10
        [Fact]
        public void RedirectsReachTheirSinkOrTheApplicationsTextOut()
        {
            var app = Host.Start();
            Sink given = new Sink(), appSink = new Sink();
            app.PyThunkInterfaceFactory.TextOutHelper = appSink;
            // The same calls run once with the given sink and once with null; the null pass ends
            // up in the app's sink. writelines(2) writes the number's text "2". The single "flush"
            // after "err c" shows that only the stderr flush reaches the sink.
            foreach (var sink in new[] { given, null })
            {
                var o = new StdOutRedir(sink);
                o.write("a");
                o.writelines(2);
                o.flush();
                var e = new StdErrRedir(sink);
                e.write("b");
                e.writelines("c");
                e.flush();
            }
            var expected = new[] { "out a", "out 2", "err b", "err c", "flush" };
            Assert.Equal(expected, given.Got);
            Assert.Equal(expected, appSink.Got);
        }

        [Fact]
        public void DebugOutFormListsEachLineInItsWindow()
        {
            var app = Host.Start();
            using (var ui = new UiThread(app))
            {
                var sink = new DebugOutForm(); // off the UI thread, as a script makes it
                sink.StdOutText("line 1");
                new StdOutRedir(sink).write("line 2");
                // Waits for a form whose ListBox holds both lines in order, then closes it. This
                // shows that text sent directly and text sent through a redirect both reach the
                // window.
                ui.OnOpen<Form>(f => f.Close(), f => f.Controls.OfType<ListBox>().Any(l => l.Items.Cast<string>().SequenceEqual(new[] { "line 1", "line 2" })));
            }
        }

        // J11
        [Fact]
        public void SettingsAreWrittenOnSetAndReadBackFromTheBlocklyFolder()
        {
            var app = Host.Start();
            var s = new SettingsHandler();
            // Given a bare name, the file is created as oven.tps in the Blockly folder of the
            // secure user-procedures data.
            s.OpenSettingsFile("oven");
            s.Set("count", 3);
            s.Set("rate", 2.5);
            s.Set("on", "TRUE");
            string file = Path.Combine(app.GetApplicationDataPath(ApplicationDataScope.AppLocalSecureUserProcs, "Blockly"), "oven.tps");
            // The file is read before anything is closed, so each Set writes at once. Numbers are
            // stored as strings, as "count":"3" shows.
            Assert.Contains("\"count\":\"3\"", File.ReadAllText(file));
            var r = new SettingsHandler();
            // Opening "oven.json" reads the oven.tps written above, so the extension given here
            // does not decide which file is read.
            r.OpenSettingsFile("oven.json");
            Assert.Equal((3, 2.5, true, "TRUE"), (r.GetInt("count"), r.GetFloat("rate"), r.GetBoolean("on"), r.GetString("on")));
        }

        [Fact]
        public void SettingsKeepWhatTheyHadAndGiveZeroOrFalseForBadValues()
        {
            var app = Host.Start();
            var s = new SettingsHandler();
            string rooted = Path.Combine(app.DataFolder, "own.json");
            // A rooted path is used as given, which is why the file appears exactly there.
            s.OpenSettingsFile(rooted);
            s.Set("n", "x1");
            s.Set("yes", "yes");
            s.Set("t", "tRuE");
            Assert.True(File.Exists(rooted));
            // Opening a missing file keeps the keys already loaded.
            s.OpenSettingsFile("missing");
            Assert.Equal(new[] { "n", "yes", "t" }, s.Dict.Keys);
            // A non-numeric value such as "x1" and an absent key both read as 0.
            Assert.Equal((0, 0.0, 0, 0.0), (s.GetInt("n"), s.GetFloat("n"), s.GetInt("none"), s.GetFloat("none")));
            // Booleans parse "tRuE" as true in any case; "yes" and an absent key read as false.
            Assert.Equal((false, false, true), (s.GetBoolean("yes"), s.GetBoolean("none"), s.GetBoolean("t")));
        }

        // J12
        [Fact]
        public void UnitsComeFromDefaultsUserPreferencesAndJson()
        {
            var app = Host.Start();
            var prefs = app.UnitPreferences.Values;
            prefs["sicgs"] = "cgs"; prefs["temperature"] = "kelvin"; prefs["time"] = "minutes"; prefs["gap"] = "micro m";
            prefs["angle"] = "degrees"; prefs["strain"] = "percent"; prefs["force"] = "dynes";
            // The true argument makes the handler read each unit from the preference values set
            // above.
            var u = new UnitsHandler(true);
            Assert.Equal((GeneralUnits.Cgs, TemperatureUnits.Kelvin, TimeUnits.Minutes, GapUnits.MicroMeters, AngleUnits.Degrees, StrainUnits.Percent, ForceUnits.Dynes),
                (u.General, u.Temperature, u.Time, u.Gap, u.Angle, u.Strain, u.Force));
            u.Torque = TorqueUnits.NewtonMeters;
            u.Frequency = FrequencyUnits.Hertz;
            var v = new UnitsHandler();
            // The JSON round trip also carries the torque and frequency units set in code, so both
            // handlers serialize alike.
            v.SetToJson(u.ToJson());
            Assert.Equal(u.ToJson(), v.ToJson());
            v.SetToDefault();
            Assert.Equal((GeneralUnits.Si, TemperatureUnits.Celsius, TimeUnits.Seconds, GapUnits.Millimeters, AngleUnits.Radians, StrainUnits.Normal, ForceUnits.Newtons, TorqueUnits.MicroNewtonMeters),
                (v.General, v.Temperature, v.Time, v.Gap, v.Angle, v.Strain, v.Force, v.Torque));
        }

        // J13
        [Fact]
        public void StopwatchCountsSecondsAndRoundValueKeepsDecimalPlaces()
        {
            var b = new BlocklyHelper();
            b.StartTimer();
            Thread.Sleep(150);
            b.StopTimer();
            // ElapsedTime is in seconds; a 150 ms sleep reads as at least 0.14.
            double stopped = b.ElapsedTime;
            Assert.InRange(stopped, 0.14, 0.9);
            Thread.Sleep(50);
            // After StopTimer the value is frozen, so 50 ms later it reads the same.
            Assert.Equal(stopped, b.ElapsedTime);
            b.StartTimer();
            // Starting again resets the count to near zero.
            Assert.InRange(b.ElapsedTime, 0, 0.1);
            // Rounds to the given number of places: 123.456 to 1 gives 123.5, 0.1249 to 2 gives
            // 0.12, and 2.7 to 0 gives 3.0.
            Assert.Equal((123.5, 0.12, 3.0), (BlocklyHelper.RoundValue(123.456, 1), BlocklyHelper.RoundValue(0.1249, 2), BlocklyHelper.RoundValue(2.7, 0)));
        }

        /// <summary>
        /// Timer windows are recognized by the class name of the form.
        /// </summary>
        static bool isTimer(Form f) { return f.GetType().Name == "TimerForm"; }

        [Fact]
        public void CountdownShowsTicksAboutEachSecondAndEndsWhenCleared()
        {
            var app = Host.Start();
            var b = new BlocklyHelper();
            using (var ui = new UiThread(app))
            {
                var clock = Stopwatch.StartNew();
                b.ShowCountdownTimer(30, windowed: true, prompt: "Hold on");
                Control clockLabel = null;
                ui.OnOpen<Form>(f =>
                {
                    Assert.Equal(("Autopilot Timer", true), (f.Text, f.Controls.Cast<Control>().Any(p => p.Controls[0].Text == "Hold on")));
                    // Keeps the label in the form's first child so the test can later check that
                    // it stops changing.
                    clockLabel = f.Controls[0].Controls[0];
                }, isTimer);
                // Each tick blocks for about a second, so two ticks take 1.9 to 3.5 s. Each tick
                // also posts SCRIPT_STATUS with its count in STATUS_STRING_2.
                var sent = Seen.Requests(() => { Assert.True(b.CountdownTimerTick()); Assert.True(b.CountdownTimerTick()); });
                Assert.InRange(clock.ElapsedMilliseconds, 1900, 3500);
                Assert.Equal(new[] { "timer:0", "timer:1" }, sent.Where(r => r.Command == "SCRIPT_STATUS").Select(r => r.Info["STATUS_STRING_2"]));
                b.ClearCountdownTimer();
                clock.Restart();
                // After the countdown is cleared, a tick returns false at once, the timer form is
                // gone, and over 1.5 s the label keeps its last text.
                Assert.False(b.CountdownTimerTick());
                Assert.InRange(clock.ElapsedMilliseconds, 0, 100);
                Assert.Empty(ui.Do(() => Application.OpenForms.Cast<Form>().Where(isTimer).ToArray()));
                string shown = ui.Do(() => clockLabel.Text);
                Thread.Sleep(1500);
                Assert.Equal(shown, ui.Do(() => clockLabel.Text));
            }
        }

        [Fact]
        public void FullScreenCountdownEndsOnItsSessionsTerminateAndHoldWaitsOutTheRest()
        {
            var app = Host.Start();
            var b = new BlocklyHelper(4712);
            using (var ui = new UiThread(app))
            {
                b.ShowCountdownTimer(30);
                // Without windowed, the timer covers the primary screen with no border.
                ui.OnOpen<Form>(f => Assert.Equal((Screen.PrimaryScreen.Bounds.Size, FormBorderStyle.None), (f.Size, f.FormBorderStyle)), isTimer);
                // The terminate notice is posted to the session given to the helper, and this ends
                // the countdown. The observers are then removed so that session's handlers do not
                // remain in the shared center.
                NotificationCenter.Manager.post("SH_ABOUTTOTERMINATE", new Notification { name = "SH_ABOUTTOTERMINATE" }, 4712);
                NotificationCenter.Manager.removeObservers(4712);
                Assert.False(b.CountdownTimerTick());

                var clock = Stopwatch.StartNew();
                b.ShowCountdownTimer(3, windowed: true);
                ui.OnOpen<Form>(f => { }, isTimer);
                b.ClearAndHoldCountdownTimer();
                // ClearAndHold returns only once the 3 s countdown has run out (2.9 to 4 s), and
                // the tick after it returns false.
                Assert.InRange(clock.ElapsedMilliseconds, 2900, 4000);
                Assert.False(b.CountdownTimerTick());
            }
        }
    }
}
