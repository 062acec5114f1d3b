/*
 * Announces a gifted subscription. The state machine records a Config id in the owner's
 * subscribedIds, then awaits two ChatUser lookups in turn: the gifter, then the recipient. It goes
 * on only when the owner's settings enable speaking subscriptions and a Config flag is false. In
 * that case it builds the message, writes two owner log entries and hands the text to messageStore
 * with a resolved voice and device. State drives resumption: -1 while running, 0 while waiting on
 * the first lookup, 1 while waiting on the second, -2 once finished. The second state machine type
 * only declares the fields it keeps across awaits.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class PageLoader
{
  private partial struct AnnouncementStateMachine : IAsyncStateMachine
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    void IAsyncStateMachine.MoveNext()
    {
      // State is copied to num, and the two are updated together. On a first call num is neither 0
      // nor 1, so execution starts the first lookup. A resume with 0 or 1 jumps straight to
      // reading that lookup's result.
      int num = State;
      PageLoader owner = Owner;
      try
      {
        ConfiguredTaskAwaitable<ChatUser>.ConfiguredTaskAwaiter userAwaiter;
        if (num != 1)
        {
          if (num != 0)
          {
            // The id is added before any await, so it stays recorded even when a lookup later
            // throws.
            owner.subscribedIds.Add(Config._JDkdZ2Hq3DGFjBVUPfPIhVmt5Ds());
            userAwaiter = owner._UhwXDYOAE5yvVVLDwuu7tgrK3qW(Config._NGQBaFHTytgzRUSuksebxe9jfBC(), Config._2TDa9rknsjShI39BjSbLMvcLInbA(), Config._skLAEQgfopM58GO9sIdrXaBLdam(), default(ViewerRole), null).ConfigureAwait(false).GetAwaiter();
            if (!userAwaiter.IsCompleted)
            {
              // Storing the awaiter in the field and returning lets the builder re-enter MoveNext
              // when it completes. With State 0, the else branch below restores the awaiter,
              // clears the field and sets State to -1.
              State = num = 0;
              awaiter = userAwaiter;
              Builder.AwaitUnsafeOnCompleted(ref userAwaiter, ref this);
              return;
            }
          }
          else
          {
            userAwaiter = awaiter;
            awaiter = default(ConfiguredTaskAwaitable<ChatUser>.ConfiguredTaskAwaiter);
            State = num = -1;
          }
          pendingUser = userAwaiter.GetResult();
          // The same Config id just added to subscribedIds is passed first here, and this lookup's
          // result becomes the recipient.
          userAwaiter = owner._UhwXDYOAE5yvVVLDwuu7tgrK3qW(Config._JDkdZ2Hq3DGFjBVUPfPIhVmt5Ds(), Config._KF8mYdGd7jrqu21CMJ0MlVkNVHU(), Config._u2IVcpBBtdQJBxygFRx2rQfk38t(), default(ViewerRole), null).ConfigureAwait(false).GetAwaiter();
          if (!userAwaiter.IsCompleted)
          {
            State = num = 1;
            awaiter = userAwaiter;
            Builder.AwaitUnsafeOnCompleted(ref userAwaiter, ref this);
            return;
          }
        }
        else
        {
          userAwaiter = awaiter;
          awaiter = default(ConfiguredTaskAwaitable<ChatUser>.ConfiguredTaskAwaiter);
          State = num = -1;
        }
        ChatUser recipient = userAwaiter.GetResult();
        // Both lookups finish before this check, so users are fetched even when the announcement
        // is disabled and nothing is spoken.
        if (owner.settings.Enabled
          && owner.settings._IICZX72i9IjDgKlz25I7mOqEtat.Speak
          && owner.settings._IICZX72i9IjDgKlz25I7mOqEtat.Subscriptions
          && !Config._6Kq5LWeS7Q8i6bHtWFkC4W6hbNJ())
        {
          string tier = EventFormatter._GNL0NfC2L8yUpZVOWAvXlTVgMoA(Config._FpCzCeZPToBZugXDpzTHt4Pqd7l());
          bool anonymous = Config._9j6yeJAclW9bFAWLMORP7iKgN1aA();
          // For anonymous gifts a fixed string replaces the gifter's name, both here and in the
          // log entry below, and the template key switches to GiftSubAnon.
          string gifterName = anonymous ? _654CFAJIq56CuMQ88mIdjVPzr.t<string>(-551366347) : owner._wtqIrWRkqpoJwMkpu2qo7Jz9SZ(pendingUser);
          string recipientName = owner._wtqIrWRkqpoJwMkpu2qo7Jz9SZ(recipient);
          // The template receives this single value, whose second and third slots both hold tier.
          QuadValues<string, string, string, string> id = new QuadValues<string, string, string, string>(gifterName, tier, tier, recipientName);
          string template = anonymous
            ? owner.settings._IICZX72i9IjDgKlz25I7mOqEtat._JLR5Ffk9t2snBlCsuBvzmOEcryM(EventString.GiftSubAnon)
            : owner.settings._IICZX72i9IjDgKlz25I7mOqEtat._JLR5Ffk9t2snBlCsuBvzmOEcryM(EventString.GiftSub);
          string message = TemplateFormatter.Format(template, new object[1]
          {
            (object) id
          });
          owner._OMqCG3nGtfBbomBQ7AL3VgiO0k6(_654CFAJIq56CuMQ88mIdjVPzr.p<string>(-787446276), string.Format(_654CFAJIq56CuMQ88mIdjVPzr.t<string>(1547246221), new object[4]
          {
            anonymous ? _654CFAJIq56CuMQ88mIdjVPzr.t<string>(-551366347) : pendingUser.Display,
            tier,
            recipient.Display,
            (object) Config._usQU25gvMvPAM0GMt0lqKQHtpkn()
          }));
          owner._OMqCG3nGtfBbomBQ7AL3VgiO0k6(_654CFAJIq56CuMQ88mIdjVPzr.q<string>(-933641416), _654CFAJIq56CuMQ88mIdjVPzr.t<string>(1661537616) + message + _654CFAJIq56CuMQ88mIdjVPzr.r<string>(-311464853));
          // The voice is resolved from the settings' Voice and an array holding DefaultVoice. A
          // null profile, or a voice failing the check below, ends the method without speaking.
          SpeechProfile profile = owner.voiceResolver._HmhJ8xFUI6B9OoZBt4bfUVUyXkE(owner.settings._IICZX72i9IjDgKlz25I7mOqEtat.Voice, new Guid?[] { owner.settings.DefaultVoice });
          if (profile != null)
          {
            PlaybackSettings voice = profile.GetRandomVoice();
            if (!PlaybackSettings._YbC8t4oUhNxot1Rism4npEXkafc(voice, null))
            {
              Guid? device = _6jP1WEAMXP4jzW7escrSBxyipap.CoalesceGuid(profile.AudioDevice, owner.settings._hGbRDQspTohEIGLqZLiWnwhbQmE.DeviceGuid);
              EventContext context = new EventContext
              {
                _hxJDRU35sTDVt4HflyWcYelWeWY = _654CFAJIq56CuMQ88mIdjVPzr.q<string>(1917572326),
                _DV8oUen4lj99jPPfCJ0J4Y52CrP = Config,
                _G1FkSwVOBTEfMKp2XFbpZArHgRb = voice,
                _BTqcrUEvBU7eLIegmchL19SacpBA = message
              };
              // Only SpeechException is handled here. It logs the voice name with both user names,
              // so a failed playback still ends in SetResult; any other exception reaches the
              // outer catch and faults the builder.
              try
              {
                owner.messageStore._vU7b9yzHbGXmtadpCsGazs2AhNL(message, voice, device, context);
              }
              catch (SpeechException)
              {
                Log.Debug(string.Concat(new string[] { voice.Name, _654CFAJIq56CuMQ88mIdjVPzr.r<string>(1163983726), gifterName, _654CFAJIq56CuMQ88mIdjVPzr.p<string>(978611364), recipientName }));
                owner._OMqCG3nGtfBbomBQ7AL3VgiO0k6(_654CFAJIq56CuMQ88mIdjVPzr.t<string>(-27478571), string.Concat(new string[] { voice.Name, _654CFAJIq56CuMQ88mIdjVPzr.p<string>(1727828002), gifterName, _654CFAJIq56CuMQ88mIdjVPzr.r<string>(93245368), recipientName }));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // pendingUser is cleared on both exit paths, so the finished state machine no longer holds
        // the gifter.
        State = -2;
        pendingUser = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      pendingUser = null;
      Builder.SetResult();
    }

    [DebuggerHidden]
    void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) => Builder.SetStateMachine(stateMachine);
  }

  [StructLayout(LayoutKind.Auto)]
  private partial struct ChatViewerStateMachine : IAsyncStateMachine
  {
    /// <summary>
    /// Context and two awaiter slots are kept across suspensions: one for a ChatUser result and one
    /// for an await without a result.
    /// </summary>
    public int State;
    public AsyncVoidMethodBuilder Builder;
    public ChatContext2 Context;
    public PageLoader Owner;
    private ConfiguredTaskAwaitable<ChatUser>.ConfiguredTaskAwaiter viewerAwaiter;
    private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter awaiterBase;
  }
}
