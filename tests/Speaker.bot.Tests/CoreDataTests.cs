using System;
using System.IO;
using Speaker.bot.Models;
using Twitch.Common.Enums;
using Xunit;

// The settings and stores keep their files in the program's data folder: one folder per run, shared by these tests.
public class CoreDataTests
{
    static CoreDataTests()
    {
        FileArchiver.BaseDirectory = Path.Combine(Path.GetTempPath(), "speakerbot-core-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(FileArchiver.OutputDirectory);
    }

    [Fact]
    public void SettingsSavedAndLoadedBackKeepTheirValues()
    {
        File.Delete(FileArchiver.CombineWithOutput("settings.json"));
        var settings = TtsSettings.Load();
        settings.Volume = 0.5f;
        settings.Permissions = UserRoles.Moderator;
        settings.events.Speak = true;
        settings.textToSpeech.AcapelaUsername = "user";
        settings.customCommands.Commands.Add(new VoiceCommand { Command = "!say" });
        settings.Save();

        var loaded = TtsSettings.Load();

        Assert.Equal(settings.InstanceId, loaded.InstanceId);
        Assert.Equal(0.5f, loaded.Volume);
        Assert.Equal(UserRoles.Moderator, loaded.Permissions);
        Assert.True(loaded.events.Speak);
        Assert.Equal("user", loaded.textToSpeech.AcapelaUsername);
        Assert.Equal("!say", Assert.Single(loaded.customCommands.Commands).Command);
        Assert.Equal(settings.events.EventStrings.Count, loaded.events.EventStrings.Count);
    }

    [Fact]
    public void OldSettingsFileMigratesItsTokensIntoTheTokenStore()
    {
        File.WriteAllText(FileArchiver.CombineWithOutput("settings.json"),
            "{'version':3,'firstAccount':{'accessToken':'a','refreshToken':'r','expiresAt':5},'streamlabs':{'accessToken':'s'}," +
            "'events':{'eventStrings':[{'type':7,'string':'gone'},{'type':0,'string':'{user} followed'}]}}");

        var settings = TtsSettings.Load();

        Assert.Equal(6, settings.SettingsVersion);
        Assert.NotEqual(Guid.Empty, settings.InstanceId);
        Assert.Equal("{user} followed", Assert.Single(settings.events.EventStrings).String);
        using var tokens = TokenStore2.Open();
        Assert.True(tokens.TryGetToken(KnownGuids.FirstId, out OAuthTokens account));
        Assert.Equal(("a", "r", 5L), (account.AccessToken, account.RefreshToken, account.ExpiresIn));
        Assert.True(tokens.TryGetToken(KnownGuids.ThirdId, out OAuthTokens streamlabs));
        Assert.Equal("s", streamlabs.AccessToken);
    }

    [Fact]
    public void ChannelDatabaseKeepsRedemptionsAcrossReopening()
    {
        var viewer = new Viewer { Id = "42", Name = "viewer" };
        using (var database = new ChannelDatabase())
        {
            database.RecordRedemption(viewer, "r1", "reward", "Hydrate", 100);
            database.RecordRedemption(viewer, "r2", "reward", "Hydrate", 50);
        }

        using (var database = new ChannelDatabase())
            Assert.Equal(150, database.GetUserPointsUsed(viewer));
    }

    [Theory]
    [InlineData(UserRoles.Moderator, false, ViewerRole.Moderator, false, false, false, true)]
    [InlineData(UserRoles.Moderator, false, ViewerRole.Vip, false, false, false, false)]
    [InlineData(UserRoles.Broadcaster, false, ViewerRole.Broadcaster, false, false, false, true)]
    [InlineData(UserRoles.Vip, false, ViewerRole.Vip, false, false, false, true)]
    [InlineData(UserRoles.Subscriber, false, ViewerRole.Viewer, true, false, false, true)]
    [InlineData(UserRoles.Regular, false, ViewerRole.Viewer, false, true, false, true)]
    [InlineData(UserRoles.Viewer, false, ViewerRole.Viewer, false, false, false, true)]
    [InlineData(UserRoles.Moderator, true, ViewerRole.Viewer, false, false, true, true)]
    [InlineData(UserRoles.Moderator, false, ViewerRole.Viewer, false, false, true, false)]
    public void ViewerPermissionFollowsRolesAndForcedViewers(UserRoles permissions, bool allowForced, ViewerRole role,
        bool subscribed, bool regular, bool forced, bool expected)
    {
        var settings = new TtsSettings { Permissions = permissions, AllowForced = allowForced };
        var registry = new ViewerRegistry(settings, new SpeakerPersistence());
        var viewer = new Viewer { Id = "1", Role = role, Subscribed = subscribed, Regular = regular, Forced = forced };

        Assert.Equal(expected, registry.IsPermitted(viewer));
    }

    [Fact]
    public void ViewerFlagsAndNicknameArePersisted()
    {
        File.Delete(FileArchiver.CombineWithOutput("viewers.json"));
        var registry = new ViewerRegistry(new TtsSettings(), new SpeakerPersistence());
        registry.LoadFromLocalDatabase();
        var viewer = registry.ApplyViewer(new Viewer { Id = "7", Name = "seven" });
        registry.SetIgnored(viewer, true);
        registry.SetForced(viewer, true);
        registry.SetNickname(viewer, "Sev");
        registry.SaveState();

        var reloaded = new ViewerRegistry(new TtsSettings(), new SpeakerPersistence());
        reloaded.LoadFromLocalDatabase();

        var stored = Assert.Single(reloaded.GetIgnoredViewers());
        Assert.Equal(("7", true, "Sev"), (stored.Id, stored.Forced, stored.Nickname));
    }

    [Fact]
    public void FolderCheckNeedsAFolderTheProgramCanWriteIn()
    {
        Assert.True(PathChecker.IsValid(FileArchiver.BaseDirectory));
        Assert.False(PathChecker.IsValid(Path.Combine(FileArchiver.BaseDirectory, "missing")));
    }
}
