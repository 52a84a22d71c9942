/*
 * Checks that an edit to the plugin's cfg file on disk goes live only once writes have stopped for
 * a while, that it reloads once, and that the file is left as written. The finally block writes
 * the original back and waits for its value, so later tests start from 30.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BepInEx.Configuration;
using UnityEngine;
using Vikings_Archer;
using Xunit;

namespace Plugin.Tests;

public class ConfigReloadTests
{
    private static int _reloads;

    // Real time passes between frames: the plugin times its quiet period on the wall clock.
    private static void Frames(double seconds, float until = float.NaN)
    {
        var clock = Stopwatch.StartNew();
        // The loop exits early once the FOV equals until. With the NaN default that comparison
        // never holds, so the loop runs the full time.
        while (clock.Elapsed.TotalSeconds < seconds && Vikings_ArcherPlugin.CE_BowZoom_Fov.Value != until) { Thread.Sleep(20); Host.Step(); }
    }

    [Fact]
    public void EditedCfgGoesLiveAfterAQuietPeriodWithoutRewritingIt()
    {
        ConfigFile config = StartedPlugin.LoadScene().Config;
        string path = config.ConfigFilePath, original = File.ReadAllText(path);
        EventHandler count = (_, _) => _reloads++;
        config.ConfigReloaded += count;
        try
        {
            // Lets a reload still pending from an earlier test's save run first.
            Frames(0.1);
            Assert.Equal(30f, Vikings_ArcherPlugin.CE_BowZoom_Fov.Value);
            string edited = original.Replace("Bow Zoom FOV = 30", "Bow Zoom FOV = 44");
            _reloads = 0;
            var sinceLastWrite = new Stopwatch();
            // Three writes 100 ms apart keep the file changing, so the value is still 30 right
            // after them.
            for (int i = 0; i < 3; i++) { File.WriteAllText(path, edited); sinceLastWrite.Restart(); Thread.Sleep(100); Host.Step(); }
            Assert.Equal(30f, Vikings_ArcherPlugin.CE_BowZoom_Fov.Value);
            Frames(3, 44f);
            Assert.Equal(44f, Vikings_ArcherPlugin.CE_BowZoom_Fov.Value);
            // The reload came at least 0.75 s after the last write, and only once for all three
            // writes.
            Assert.True(sinceLastWrite.Elapsed.TotalSeconds >= 0.75);
            Assert.Equal(1, _reloads);
            Assert.Equal(edited, File.ReadAllText(path));
        }
        finally
        {
            File.WriteAllText(path, original);
            Frames(3, 30f);
            config.ConfigReloaded -= count;
            Host.Reset();
        }
        Assert.Equal(30f, Vikings_ArcherPlugin.CE_BowZoom_Fov.Value);
    }
}
