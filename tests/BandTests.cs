/*
 * Tests that drive a BWMToolBand inside a Host strip window with clicks, mouse releases and its
 * taskbar interfaces, then check what reaches the player. That is either what TestPlayer's window
 * records, read back with Await, or what Player.exe prints, captured by StartedPlayer. Traffic
 * toward the band goes through TestPlayer.Send or lines written to the player's standard input,
 * and Pump runs the message loop so posted messages get handled. Tests that change settings wrap
 * them in KeptSettings so the registry key is put back on disposal. They set values the band reads
 * at start before constructing Host. RuleTests check the play button, the settings defaults and
 * the marquee offset on their own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using TransparentTaskBarTool.SmallPreviewBar;
using TransparentTaskBarTool.Stubs;
using Xunit;

namespace TransparentTaskBarTool.Tests
{
    /// <summary>
    /// Each test builds its own Host. Where messages are checked, a TestPlayer window must exist
    /// before the band sends, since Await only returns what that window has received.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Taskbar_loads_the_band_with_its_marquee()
        {
            using (new KeptSettings())
            {
                // Set before the Host is built, so the band starts with the marquee enabled.
                settings.ShowMarquee = true;
                using (Host host = new Host())
                {
                    DESKBANDINFO info = new DESKBANDINFO();
                    // Only the mask bit 0x1 is set, and only ptMinSize is asserted afterwards.
                    info.dwMask = 0x1;
                    ((IDeskBand)host.Band).GetBandInfo(0, 0, ref info);
                    Assert.Equal(new Point(174, 25), info.ptMinSize);

                    MarqueeProgressBar marquee = host.Get<MarqueeProgressBar>("marqueeProgressBar1");
                    Assert.True(host.Band.Visible && marquee.Visible);
                    // This is the marquee text before any track title has been sent.
                    Assert.Equal("- No songs loaded -", marquee.Text);
                    Assert.Equal(26, host.Get<SmallVolumeControl>("trkVolume").Width);
                }
            }
        }

        [Fact]
        public void Showing_the_band_tells_only_a_running_player()
        {
            using (new KeptSettings())
            {
                // were ToolBarShow sent with no player running, the band would start this one
                settings.PathToEXE = StartedPlayer.Path;
                using (Host host = new Host())
                {
                    // No player window exists yet, so the ShowDW(true) done inside Host went
                    // nowhere.
                    Assert.False(host.Get<WindowsMessaging>("WM").IsMainProgramOpen());
                    using (TestPlayer player = new TestPlayer())
                    {
                        // Await waits for one message and then pumps 150 ms more, so a second
                        // message would lengthen the array and fail the assert.
                        host.Band.ShowDW(true);
                        Assert.Equal(new[] { "control ToolBarShow" }, player.Await(1));
                    }
                }
            }
        }

        [Fact]
        public void Transport_buttons_send_play_pause_resume_stop_previous_next()
        {
            using (Host host = new Host())
            using (TestPlayer player = new TestPlayer())
            {
                // SmallPlayButton flips its own state on each click, so three clicks give Play,
                // Pause, Resume in turn.
                foreach (PlayMessageValues state in new[] { PlayMessageValues.Play, PlayMessageValues.Pause, PlayMessageValues.Resume })
                {
                    host.Click("btnPlay");
                    Assert.Equal(new[] { "play " + state }, player.Await(1));
                    // The state is posted back to the band as the player would do it, then pumped
                    // for 200 ms so it is handled before the next click.
                    player.Send(player.Play, (int)state);
                    Pump.For(200);
                }
                host.Click("btnStop");
                host.Click("btnBack");
                host.Click("btnForward");
                // One Await for all three clicks also checks that the messages arrive in click
                // order.
                Assert.Equal(new[] { "play Stop", "play Previous", "play Next" }, player.Await(3));
            }
        }

        [Fact]
        public void Window_buttons_open_the_players_windows()
        {
            using (Host host = new Host())
            using (TestPlayer player = new TestPlayer())
            {
                foreach (string button in new[] { "btnOpenFiles", "btnPlaylist", "btnSessions", "btnOpenVis", "btnEqualizer" })
                {
                    host.Click(button);
                }
                // The five control messages must come in the same order as the clicks.
                Assert.Equal(
                    new[] { "control OpenSoundFiles", "control ShowPlaylist", "control ShowSessions", "control OpenVisWindow", "control ShowEqualizer" },
                    player.Await(5));
            }
        }

        [Fact]
        public void Restore_and_close_tell_the_player_and_take_the_band_away()
        {
            using (new KeptSettings())
            using (Host host = new Host())
            {
                // With PathToEXE pointing at Player.exe, a message sent with no player running
                // could start one.
                settings.PathToEXE = StartedPlayer.Path;
                using (TestPlayer player = new TestPlayer())
                {
                    host.Click("btnMaximize");
                    Assert.False(host.Band.Visible);
                    // Maximize hid the band, so it is shown again before Close is clicked.
                    host.Band.ShowToolBar();
                    host.Click("btnClose");
                    Assert.False(host.Band.Visible);
                    Assert.Equal(new[] { "control Maximize", "control CloseProgram" }, player.Await(2));
                }

                // Close with no player running sends nothing, so it starts none either
                host.Band.ShowToolBar();
                host.Click("btnClose");
                Assert.False(host.Band.Visible);
                // No player window appears, so closing with nothing running started nothing.
                Assert.False(host.Get<WindowsMessaging>("WM").IsMainProgramOpen());

                // Restore starts it
                host.Band.ShowToolBar();
                // StartedPlayer points standard output at a log file during the click, so the
                // Player.exe started by the band writes its lines there.
                using (StartedPlayer started = new StartedPlayer(() => host.Click("btnMaximize")))
                {
                    // Printed pumps for up to 8 s, and the log text serves as the failure message.
                    Assert.True(started.Printed("control Maximize\n"), started.Output);
                    Assert.False(host.Band.Visible);
                }
            }
        }

        [Fact]
        public void A_command_starts_the_player_when_none_runs_and_its_file_exists()
        {
            using (new KeptSettings())
            using (Host host = new Host())
            {
                settings.PathToEXE = StartedPlayer.Path;
                using (StartedPlayer started = new StartedPlayer(() => host.Click("btnStop")))
                {
                    // The started player logs a control line and then the Stop, in that order, so
                    // the click that started it still delivers its command.
                    Assert.True(started.Printed("control 12\nplay Stop\n"), started.Output);
                }

                // A temp path with no file behind it.
                settings.PathToEXE = Path.Combine(Path.GetTempPath(), "no-such-player.exe");
                host.Click("btnStop");
                // No window appears, so clicking with a missing executable starts nothing.
                Assert.False(host.Get<WindowsMessaging>("WM").IsMainProgramOpen());
            }
        }

        [Fact]
        public void Volume_goes_both_ways()
        {
            using (Host host = new Host())
            using (TestPlayer player = new TestPlayer())
            {
                SmallVolumeControl volume = host.Get<SmallVolumeControl>("trkVolume");
                // The release is raised 11 px into the volume control by calling OnMouseUp through
                // reflection.
                Pump.Release(volume, 11);
                Assert.NotEqual(0, volume.Value);
                // The band sends the exact value the control settled on.
                Assert.Equal(new[] { "volume " + volume.Value }, player.Await(1));

                player.Send(player.Volume, 70);
                // A volume posted by the player moves the control, which only happens once the
                // message loop has run.
                Assert.True(Pump.Until(() => volume.Value == 70));
            }
        }

        [Fact]
        public void Seek_goes_both_ways_without_echoing_the_players_position()
        {
            using (Host host = new Host())
            using (TestPlayer player = new TestPlayer())
            {
                SmallPreviewBar.SmallPreviewBar seek = host.Get<SmallPreviewBar.SmallPreviewBar>("smallPreviewBar1");
                MarqueeProgressBar marquee = host.Get<MarqueeProgressBar>("marqueeProgressBar1");
                // the marker (7 px) centres on x 26 of a 51 px bar: 100 * 23 / 44
                Pump.Release(seek, 26);
                // 100 * 23 / 44 is about 52.27, which is sent as 52, and the marquee mirrors the
                // same percentage.
                Assert.Equal(new[] { "timeline 52" }, player.Await(1));
                Assert.Equal(52f, marquee.Percent);

                player.Send(player.Timeline, 30);
                Assert.True(Pump.Until(() => seek.Percent == 30 && marquee.Percent == 30));
                // After the player's position of 30 reaches both bars, Await(0) pumps 150 ms and
                // finds nothing, so the update was not echoed back.
                Assert.Empty(player.Await(0));
            }
        }

        [Fact]
        public void What_the_player_sends_reaches_the_band()
        {
            using (new KeptSettings())
            using (Host host = new Host())
            {
                ProcessStartInfo start = new ProcessStartInfo(StartedPlayer.Path);
                start.UseShellExecute = false;
                start.RedirectStandardInput = true;
                start.RedirectStandardOutput = true;
                // Player.exe is started directly, reading commands from its redirected standard
                // input. Its output is redirected so it does not mix with the test's own output.
                using (Process player = Process.Start(start))
                {
                    // Wait until the player's window exists before sending anything.
                    Assert.True(Pump.Until(() => host.Get<WindowsMessaging>("WM").IsMainProgramOpen()));
                    SmallPlayButton play = host.Get<SmallPlayButton>("btnPlay");
                    MarqueeProgressBar marquee = host.Get<MarqueeProgressBar>("marqueeProgressBar1");
                    // Writes one command line to the player, then pumps until the band shows the
                    // expected state or 8 s pass.
                    Func<string, Func<bool>, bool> type = (line, done) =>
                    {
                        player.StandardInput.WriteLine(line);
                        return Pump.Until(done);
                    };

                    Assert.True(type("play Pause", () => play.Playing && play.Paused));
                    Assert.True(type("play Resume", () => play.Playing && !play.Paused));
                    Assert.True(type("play Stop", () => !play.Playing));
                    // Non-ASCII text must reach the marquee unchanged.
                    Assert.True(type("text 07 - Über den Wolken", () => marquee.Text == "07 - Über den Wolken"));
                    // CloseProgram and Maximize both hide the band, and ToolBarShow brings it
                    // back.
                    Assert.True(type("control CloseProgram", () => !host.Band.Visible));
                    Assert.True(type("control ToolBarShow", () => host.Band.Visible));
                    Assert.True(type("control Maximize", () => !host.Band.Visible));

                    host.Click("btnClose");
                    // The band's Close button makes the running player exit within 5 s.
                    Assert.True(player.WaitForExit(5000));
                }
            }
        }

        [Fact]
        public void Context_menu_lists_the_entries_and_runs_each()
        {
            using (new KeptSettings())
            using (Host host = new Host())
            using (TestPlayer player = new TestPlayer())
            {
                settings.ShowMarquee = true;
                // Builds a fresh popup menu, fills it from the band starting at id 100, reads the
                // entries as "id text" and destroys the menu. The 14 returned matches the 14
                // entries listed below.
                Func<string[]> query = () =>
                {
                    nint hMenu = Taskbar.CreatePopupMenu();
                    Assert.Equal(14, host.Band.QueryContextMenu(hMenu, 0, 100, 200, 0));
                    string[] entries = Taskbar.ReadMenu(hMenu).Select(e => e.Key + " " + e.Value).ToArray();
                    Taskbar.DestroyMenu(hMenu);
                    return entries;
                };
                Assert.Equal(new[]
                {
                    "100 1.0.0", "100 Open Sound Files...", "107 Open URL...", "-1 ",
                    "101 Disable Marquee On Mouse Out", "-1 ",
                    "102 Playlist / Session List", "103 Equalizer", "104 Session Editor", "108 Visualization Window", "-1 ",
                    "105 Maximize Mind Stereo", "106 Close Mind Stereo", "-1 ",
                }, query());

                MarqueeProgressBar marquee = host.Get<MarqueeProgressBar>("marqueeProgressBar1");
                // Verb 1 maps to id 101. It turns the marquee setting off, hides the marquee and
                // relabels the entry as Enable.
                Taskbar.Invoke(host.Band, 1);
                Assert.False(settings.ShowMarquee);
                Assert.False(marquee.Visible);
                Assert.Equal("101 Enable Marquee On Mouse Out", query()[4]);

                // Verb n maps to id 100 + n. Maximize (5) and Close (6) come last here and in the
                // expected messages.
                foreach (int verb in new[] { 0, 2, 3, 4, 7, 8, 5, 6 })
                {
                    Taskbar.Invoke(host.Band, verb);
                }
                Assert.Equal(new[]
                {
                    "control OpenSoundFiles", "control ShowPlaylist", "control ShowEqualizer", "control ShowEditor",
                    "control OpenURL", "control OpenVisWindow", "control Maximize", "control CloseProgram",
                }, player.Await(8));
            }
        }

        [Fact]
        public void Marquee_hides_under_the_mouse_and_comes_back_once_it_leaves_the_band()
        {
            using (new KeptSettings())
            {
                settings.ShowMarquee = true;
                using (Host host = new Host())
                {
                    MarqueeProgressBar marquee = host.Get<MarqueeProgressBar>("marqueeProgressBar1");
                    // Put the cursor over the marquee, inside the band.
                    Cursor.Position = marquee.PointToScreen(new Point(80, 10));
                    Assert.True(Pump.Until(() => !marquee.Visible));
                    Pump.For(400);
                    // The marquee stays hidden for 400 ms while the cursor remains over the band.
                    Assert.False(marquee.Visible);

                    // This is the same point Host starts from, away from the strip at (40,40).
                    Cursor.Position = new Point(600, 400);
                    Assert.True(Pump.Until(() => marquee.Visible));
                }
            }
        }

        [Fact]
        public void Register_writes_the_band_for_the_shell_and_unregister_takes_it_away()
        {
            // The CLSID key path uses the GUID in braces format, as written under
            // HKEY_CLASSES_ROOT.
            string clsid = @"CLSID\" + new Guid("7B0EC9D2-835A-44d8-8377-39CDF6A391F5").ToString("B");
            BandObject.Register(typeof(BWMToolBand));
            try
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(clsid))
                {
                    Assert.Equal("Transparent TaskBar Tool", key.GetValue(null));
                    Assert.Equal("Transparent TaskBar Tool", key.GetValue("MenuText"));
                    Assert.Equal("Transparent TaskBar Tool extension to Transparent products.", key.GetValue("HelpText"));
                    Assert.Equal("Apartment", key.OpenSubKey("InprocServer32").GetValue("ThreadingModel"));
                    // Category names are uppercased and sorted, so case and order do not affect
                    // the comparison.
                    Assert.Equal(
                        new[] { "{00021492-0000-0000-C000-000000000046}", "{00021494-0000-0000-C000-000000000046}" },
                        key.OpenSubKey("Implemented Categories").GetSubKeyNames().Select(n => n.ToUpperInvariant()).OrderBy(n => n));
                }
            }
            finally
            {
                // Runs even when an assert fails, so the registration is never left behind.
                BandObject.Unregister(typeof(BWMToolBand));
            }
            // Unregister removes the whole CLSID key.
            Assert.Null(Registry.ClassesRoot.OpenSubKey(clsid));
        }
    }

    /// <summary>
    /// These tests check single controls and settings, with a Host only for the settings test.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Play_button_flips_its_own_state_before_click_is_raised()
        {
            SmallPlayButton button = new SmallPlayButton();
            List<string> seen = new List<string>();
            // The handler records the state at the moment Click is raised, which shows the button
            // has already changed by then.
            button.Click += delegate { seen.Add(button.Playing + " " + button.Paused); };
            button.PerformClick();
            button.PerformClick();
            button.PerformClick();
            // Three clicks go playing, then paused, then resumed. Playing stays true throughout.
            Assert.Equal(new[] { "True False", "True True", "True False" }, seen);
        }

        [Fact]
        public void Settings_are_on_and_empty_when_absent_and_an_off_marquee_starts_hidden()
        {
            using (new KeptSettings())
            {
                // Deleting the key is safe here because KeptSettings writes back what was found
                // when the test ends.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\TransparentTaskBarTool", false);
                Assert.True(settings.ShowMarquee);
                Assert.Equal("", settings.PathToEXE);

                settings.ShowMarquee = false;
                // Turning the marquee off stores 0 under ShowMarquee in the user's key.
                Assert.Equal(0, Registry.GetValue(@"HKEY_CURRENT_USER\Software\TransparentTaskBarTool", "ShowMarquee", null));
                using (Host host = new Host())
                {
                    // A band created with the setting off starts with its marquee hidden.
                    Assert.False(host.Get<MarqueeProgressBar>("marqueeProgressBar1").Visible);
                }
            }
        }

        [Fact]
        public void Marquee_scrolls_while_started_holds_while_paused_and_stops_back_at_its_start()
        {
            using (MarqueeProgressBar marquee = new MarqueeProgressBar())
            {
                // m_Offset is private, so its value is read through reflection.
                FieldInfo offset = typeof(MarqueeProgressBar).GetField("m_Offset", BindingFlags.NonPublic | BindingFlags.Instance);
                marquee.SetText("a track");
                marquee.Start();
                // Once started, the offset goes negative as the text scrolls. Below -2 shows it
                // moved more than once.
                Assert.True(Pump.Until(() => (int)offset.GetValue(marquee) < -2));

                marquee.Paused = true;
                int held = (int)offset.GetValue(marquee);
                Pump.For(300);
                // While paused the offset stays where it was after 300 ms of pumping.
                Assert.Equal(held, (int)offset.GetValue(marquee));

                marquee.Percent = 50;
                marquee.Stop();
                // Stop puts the offset back to 0 but keeps the percentage at 50.
                Assert.Equal(0, (int)offset.GetValue(marquee));
                Assert.Equal(50f, marquee.Percent);

                marquee.Start();
                marquee.Paused = true;
                marquee.StopAll();
                Assert.False(marquee.Paused);
                // StopAll also clears Paused and resets Percent to 0.
                Assert.Equal(0f, marquee.Percent);
            }
        }
    }
}
