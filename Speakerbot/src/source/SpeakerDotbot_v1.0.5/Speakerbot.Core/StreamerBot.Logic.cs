/*
 * Turns a chat message into a queued speech request. The text is filtered, cut past any command,
 * checked for URLs and a word limit, and may get the speaker's name in front; then a voice and
 * output device are picked in order of precedence. The rest of the class detaches handlers and
 * releases timers, records viewers through the endpoint and raises messageSpoken, answers ignore
 * and block checks, and fetches chatter lists from serverUri.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

public partial class SpeechEventHandler
{
  public void Dispose()
  {
    // Each Elapsed handler is removed before its timer is passed to adg, first for the activity
    // timer and then for heartbeatTimer.
    _o37xu0Padr0euNOBbTA4QgCOPzv -= OnActivity;
    _wEXSPpTI0dULDaUbzT7IGOR8cOI.Elapsed -= _fOk3SG0d3WGzafcBkgpKC3Xomok;
    adg(_wEXSPpTI0dULDaUbzT7IGOR8cOI);
    heartbeatTimer.Elapsed -= _pHbqcyXpbGZNMzNxJKutTR63VBF;
    adg(heartbeatTimer);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void SpeakMessage(
    ChatMessage message,
    Viewer viewer,
    string command = null,
    VoiceProfile3 userVoice = null,
    bool alwaysSpeak = true)
  {
    string text = aei(aeh(message));
    // A true result drops the whole message; the ref parameter lets the filter rewrite the text.
    if (FilterBannedWords(ref text))
      return;
    // Emote handling may rewrite text in place, so it runs before the command prefix is cut off.
    BuildEmoteList(ael(message), aem(message), ref text);
    if (!aek(command))
    {
      // The cut starts one past afv(command); if that index is not below afv(text), nothing is
      // left to speak and the message is dropped.
      int index = afv(command) + 1;
      if (index >= afv(text))
        return;
      text = afy(text, index);
    }
    if (settings.UrlFilter != SpamFilterMode.None)
    {
      // In any mode other than None, a match either drops the message or, under Strip, keeps only
      // the text before the match.
      int urlIndex = aen(text, Module.r<string>(208668044));
      if (urlIndex > -1)
      {
        if (settings.UrlFilter != SpamFilterMode.Strip)
          return;
        text = aeo(text, 0, urlIndex);
      }
    }
    int wordCount;
    // A message over the limit is reported with the viewer's display name, word count and text,
    // and is not spoken.
    if (ExceedsWordLimit(text, out wordCount))
    {
      _iMB7TwGBljGJVW9VKIN265mOWSE(Module.s<string>(1697122126), aeg(Module.q<string>(-1488251748), viewer.Display, (object) wordCount, text));
      return;
    }
    if (afv(text) == 0)
      return;
    // Name prefixing applies only when the caller passes alwaysSpeak as false; a set
    // _HI4uYsKFIgpn9TtWiq6i9Xe9f8e replaces the display name.
    if (!alwaysSpeak && settings.SayUserName)
    {
      string name = viewer.Display;
      if (!aek(viewer._HI4uYsKFIgpn9TtWiq6i9Xe9f8e))
        name = viewer._HI4uYsKFIgpn9TtWiq6i9Xe9f8e;
      // With a grace period of 30 seconds, a viewer last stamped at 12:00:00 who writes at
      // 12:00:20 is spoken without a name. A viewer missing from expiryTimes gets
      // DateTime.MinValue, so the name is spoken. The stamp is refreshed on every message, so
      // steady chatting keeps the name suppressed.
      if (settings.LastSpokeGraceSeconds > 0d)
      {
        DateTime lastSpoke;
        expiryTimes.TryGetValue(viewer.Id, out lastSpoke);
        if (DateTime.Now >= lastSpoke.AddSeconds(settings.LastSpokeGraceSeconds))
        {
          StringBuilder sb = afz();
          aga(sb, aaw(name, Module.r<string>(-2013396875)));
          if (!agb(message) && !aek(settings.UserSaidPostfix))
            aga(sb, aaw(settings.UserSaidPostfix, Module.q<string>(-249875888)));
          aga(sb, text);
          text = agc(sb);
        }
        expiryTimes[viewer.Id] = DateTime.Now;
      }
      else if (!settings.SayUsernameLastDifferent || agd(lastSpeakerId, viewer.Id))
      {
        StringBuilder sb = afz();
        aga(sb, aaw(name, Module.q<string>(377509774)));
        if (!agb(message) && !aek(settings.UserSaidPostfix))
          aga(sb, aaw(settings.UserSaidPostfix, Module.s<string>(249066049)));
        aga(sb, text);
        text = agc(sb);
        lastSpeakerId = viewer.Id;
      }
    }
    // Later steps override earlier ones: viewer preset, sticky voice, highlight override, the
    // default preset only while no voice is set, and finally an explicit userVoice. Preset devices
    // fall back to the global device through CoalesceGuid.
    VoiceProfile3 selectedVoice = null;
    Guid? device = new Guid?();
    VoiceProfile2 viewerPreset = connectionState.FindItemWithVoices(viewer._TMHlSTBfSeWe7G6gRddbBEH5IVH, Array.Empty<Guid?>());
    if (viewerPreset != null)
    {
      selectedVoice = viewerPreset.PickRandomVoice();
      device = RandomTokenGenerator.CoalesceGuid(viewerPreset.AudioDevice, settings.TextToSpeech.DeviceGuid);
    }
    if (settings.StickyRandomVoice && viewer._OKcTNDetGSJp1BGknxYJEtR4k7A != null)
    {
      selectedVoice = viewer._OKcTNDetGSJp1BGknxYJEtR4k7A;
      device = RandomTokenGenerator.CoalesceGuid(viewer._t7CC25dDzWXPkqukppyZLEV0OC5, settings.TextToSpeech.DeviceGuid);
    }
    if (settings.HighlightVoiceOverride && age(message))
    {
      VoiceProfile2 highlightPreset = connectionState.FindItemWithVoices(settings.HighlightVoice, Array.Empty<Guid?>());
      if (highlightPreset != null)
      {
        device = RandomTokenGenerator.CoalesceGuid(highlightPreset.AudioDevice, settings.TextToSpeech.DeviceGuid);
        selectedVoice = highlightPreset.PickRandomVoice();
      }
    }
    if (selectedVoice == null)
    {
      VoiceProfile2 defaultPreset = connectionState.FindItemWithVoices(settings.DefaultVoice, Array.Empty<Guid?>());
      if (defaultPreset != null)
      {
        selectedVoice = defaultPreset.PickRandomVoice();
        device = RandomTokenGenerator.CoalesceGuid(defaultPreset.AudioDevice, settings.TextToSpeech.DeviceGuid);
      }
    }
    if (userVoice != null)
    {
      selectedVoice = userVoice;
      device = settings.TextToSpeech.DeviceGuid;
    }
    // When no source yields a voice, the message is dropped without any log.
    if (selectedVoice == null)
      return;
    SpeechRequest3 request = new SpeechRequest3()
    {
      _kGnjqRHoynASkI2QkRtvGGhAac = viewer,
      _HG1A2ycxgXLoaDGWwzyefzsMchM = message,
      voice = selectedVoice,
      text = text
    };
    try
    {
      // Only SpeechException is caught and reported twice, with voice name and viewer; other
      // exceptions reach the caller.
      this._2G0HHsBEB4YQIw3JVAnaoUiM6OM.EnqueueSpeech(text, selectedVoice, device, request, false);
    }
    catch (SpeechException)
    {
      adi(aej(selectedVoice.Name, Module.q<string>(1388175854), viewer.Display));
      _iMB7TwGBljGJVW9VKIN265mOWSE(Module.r<string>(-515018660), aej(selectedVoice.Name, Module.r<string>(1226641877), viewer.Display));
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal Viewer ProcessMessage(Viewer2 twitchChatter, bool alwaysSpeak = true)
  {
    Stopwatch stopwatch = aex();
    Viewer viewer = this.endpoint.AddOrUpdate(twitchChatter, alwaysSpeak);
    aff(stopwatch);
    TimeSpan elapsed = agf(stopwatch);
    // Only endpoint updates slower than 300 ms are logged, with the viewer name and milliseconds.
    if (elapsed.TotalMilliseconds > 300d)
    {
      elapsed = agf(stopwatch);
      agg(aes(Module.r<string>(1738419519), viewer.Name, (object) elapsed.TotalMilliseconds));
    }
    // The event fires even when nothing was spoken; the null-conditional call allows no
    // subscribers.
    this.messageSpoken?.Invoke((object) this, viewer);
    return viewer;
  }

  private Viewer UpdateViewer(Viewer viewer)
  {
    viewer = this.endpoint.AddOrUpdate(viewer, true);
    this.messageSpoken?.Invoke((object) this, viewer);
    return viewer;
  }

  public bool IsIgnored(Viewer2 twitchChatter)
  {
    // Until IsReady, only retryPolicy decides; once ready, a chatter whose adm value matches that
    // of _gMsvUY6Gnv6Rba6SYhnMz7bBxyD, ignoring case, is ignored.
    if (IsReady && afn(adm(twitchChatter), adm(_gMsvUY6Gnv6Rba6SYhnMz7bBxyD), StringComparison.OrdinalIgnoreCase))
      return true;
    return retryPolicy.HasVipFlagForId(adm(twitchChatter));
  }

  public bool IsBlocked(Viewer2 twitchChatter) => retryPolicy._iSLuSDIjUSetQtg58u2bV2UA4zu(adm(twitchChatter));

  private Task<List<Viewer2>> GetChattersAsync() => agh(serverUri, _gMsvUY6Gnv6Rba6SYhnMz7bBxyD);

  private Task<ChatterSnapshot> GetChatterSnapshotAsync() => agi(serverUri);

  private Task<List<Viewer2>> GetChattersByNameAsync() => agj(serverUri, adm(_gMsvUY6Gnv6Rba6SYhnMz7bBxyD));

  private Task<IEnumerable<Viewer2>> GetVisibleChattersAsync() => agk(serverUri, adm(_gMsvUY6Gnv6Rba6SYhnMz7bBxyD));

  private Task<IEnumerable<Viewer2>> GetModeratorsAsync() => agl(serverUri, adm(_gMsvUY6Gnv6Rba6SYhnMz7bBxyD));

  private Task<List<Viewer2>> GetAllChattersAsync() => agh(serverUri, _gMsvUY6Gnv6Rba6SYhnMz7bBxyD);

  private Task<List<BanRecord>> GetSubscribersAsync() => agm(serverUri, adm(_gMsvUY6Gnv6Rba6SYhnMz7bBxyD));

  private Task<List<FollowerInfo>> GetFollowersAsync() => agn(serverUri, adm(_gMsvUY6Gnv6Rba6SYhnMz7bBxyD), true);

  private bool MatchesIgnoredVoice(VoiceProfile voice)
  {
    Guid id = voice.Id;
    Guid? ignoredVoicesProfile = settings.IgnoredVoicesProfile;
    // With no IgnoredVoicesProfile set, no voice matches; otherwise the Guids must be equal.
    if (!ignoredVoicesProfile.HasValue)
      return false;
    return id == ignoredVoicesProfile.GetValueOrDefault();
  }

  /// <summary>
  /// Returns true only when the ago value is absent from AllowedEmotes.
  /// </summary>
  private bool IsAllowed(ViewerSummary summary) => !this.settings.AllowedEmotes.Contains(ago(summary));

  internal static bool IsValidTarget(Connection connection) => connection._Eh2HXYUTxuEad35Nq85gR76584L();
}
