using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Serilog;

public partial class PageLoader
{
    [StructLayout(LayoutKind.Auto)]
    private struct PingState : IAsyncStateMachine
    {
        public int State;

        public AsyncTaskMethodBuilder Builder;

        public PageLoader Owner;

        private Stopwatch stopwatch;

        private ConfiguredTaskAwaitable<List<ChatMessageSource>>.ConfiguredTaskAwaiter awaiter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IAsyncStateMachine.MoveNext()
        {
            int state = State;
            PageLoader owner = Owner;
            try
            {
                ConfiguredTaskAwaitable<List<ChatMessageSource>>.ConfiguredTaskAwaiter pageAwaiter;
                if (state != 0)
                {
                    stopwatch = StartStopwatch();
                    pageAwaiter = owner._gK2J4QZAXAdtndGTC0alfxPoem8<List<ChatMessageSource>>(new Func<Task<List<ChatMessageSource>>>(owner.FetchPageListAsync)).ConfigureAwait(false).GetAwaiter();
                    if (!pageAwaiter.IsCompleted)
                    {
                        State = 0;
                        awaiter = pageAwaiter;
                        Builder.AwaitUnsafeOnCompleted(ref pageAwaiter, ref this);
                        return;
                    }
                }
                else
                {
                    pageAwaiter = awaiter;
                    awaiter = default(ConfiguredTaskAwaitable<List<ChatMessageSource>>.ConfiguredTaskAwaiter);
                    State = -1;
                }

                List<ChatMessageSource> pages = pageAwaiter.GetResult();
                if (pages != null)
                {
                    Log.Debug<int>(Module.s<string>(1799258419), pages.Count);
                    Stopwatch splitWatch = StartStopwatch();
                    var split = owner.keyLogger._e9FleauN7yja3OLkehuAbhbZ0ik(pages);
                    List<ChatUser> known = split.Item1;
                    List<ChatUser> unresolved = split.Item2;
                    StopStopwatch(splitWatch);
                    LogDebug(FormatAll(Module.r<string>(1447962255), new object[]
                    {
                        pages.Count,
                        known.Count,
                        unresolved.Count,
                        GetElapsed(splitWatch).TotalMilliseconds
                    }));
                    if (unresolved.Count > 0)
                    {
                        foreach (ChatUser user in unresolved)
                        {
                            if (!user.Subscribed)
                            {
                                user.Subscribed = owner.subscribedIds.Contains(ToText(user.Id));
                            }
                        }
                        List<ChatUser> resolved = owner.keyLogger._9u245vFzEZTsjLsCIeZqsewESlo(unresolved);
                        LogDebug(Format(Module.s<string>(439160083), resolved.Count));
                        known.AddRange(resolved);
                    }
                }
                else
                {
                    LogError(Module.t<string>(2010099545));
                }

                StopStopwatch(stopwatch);
                string elapsedMessage = Module.t<string>(276598141);
                TimeSpan elapsed = GetElapsed(stopwatch);
                LogDebug(Format(elapsedMessage, elapsed.TotalMilliseconds));
            }
            catch (Exception exception)
            {
                State = -2;
                stopwatch = null;
                Builder.SetException(exception);
                return;
            }
            State = -2;
            stopwatch = null;
            Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }

        internal static Stopwatch StartStopwatch()
        {
            return Stopwatch.StartNew();
        }

        internal static void LogError(string message)
        {
            Log.Error(message);
        }

        internal static void StopStopwatch(Stopwatch watch)
        {
            watch.Stop();
        }

        internal static TimeSpan GetElapsed(Stopwatch watch)
        {
            return watch.Elapsed;
        }

        internal static string FormatAll(string format, object[] args)
        {
            return string.Format(format, args);
        }

        internal static void LogDebug(string message)
        {
            Log.Debug(message);
        }

        internal static string ToText(object value)
        {
            return value.ToString();
        }

        internal static string Format(string format, object arg)
        {
            return string.Format(format, arg);
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct PendingSyncStateMachine : IAsyncStateMachine
    {
        public int State;

        public AsyncTaskMethodBuilder Builder;

        public PageLoader Owner;

        private ConfiguredTaskAwaitable<List<PageInfo>>.ConfiguredTaskAwaiter pendingAwaiter;
    }

    private partial struct ApplyChangesStateMachine : IAsyncStateMachine
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IAsyncStateMachine.MoveNext()
        {
            int state = State;
            PageLoader owner = _rrH3BS99NfISudw8BQqAbf8knhE;
            try
            {
                if (state != 0)
                {
                    if (IsQueueReady(owner.Page) || IsQueueRunning(owner.Page))
                    {
                        LogDebug(Concat(Module.r<string>(157828074), GetSourceTitle(owner.Page)));
                        ConfiguredTaskAwaitable<List<ChatMessageSource>>.ConfiguredTaskAwaiter pageAwaiter = owner._gK2J4QZAXAdtndGTC0alfxPoem8<List<ChatMessageSource>>(new Func<Task<List<ChatMessageSource>>>(owner.FetchPagesAsync)).ConfigureAwait(false).GetAwaiter();
                        if (!pageAwaiter.IsCompleted)
                        {
                            State = 0;
                            Awaiter = pageAwaiter;
                            Builder.AwaitUnsafeOnCompleted(ref pageAwaiter, ref this);
                            return;
                        }
                        ApplyPages(owner, pageAwaiter.GetResult());
                    }
                    else
                    {
                        Log.Debug<string>(Module.s<string>(1582286564), GetSourceName(owner.Page));
                    }
                }
                else
                {
                    ConfiguredTaskAwaitable<List<ChatMessageSource>>.ConfiguredTaskAwaiter pageAwaiter = Awaiter;
                    Awaiter = default(ConfiguredTaskAwaitable<List<ChatMessageSource>>.ConfiguredTaskAwaiter);
                    State = -1;
                    ApplyPages(owner, pageAwaiter.GetResult());
                }
            }
            catch (Exception exception)
            {
                State = -2;
                Builder.SetException(exception);
                return;
            }
            State = -2;
            Builder.SetResult();
        }

        private static void ApplyPages(PageLoader owner, List<ChatMessageSource> pages)
        {
            if (pages == null)
            {
                LogError(Module.t<string>(-71963788));
                return;
            }

            Log.Debug<string, int>(Module.q<string>(1748269420), GetSourceName(owner.Page), pages.Count);
            owner._OMqCG3nGtfBbomBQ7AL3VgiO0k6(Module.t<string>(1772733770), Format(Module.s<string>(-1124787159), GetSourceName(owner.Page), (object)pages.Count));
            owner.subscribedIds.Clear();
            pages.ForEach(new Action<ChatMessageSource>(owner.ProcessPage));
            var split = owner.keyLogger._ZGqgCM6swrlZiOWsPxuYWrNfQ5h(pages);
            List<ChatUser> kept = split.Item1;
            List<ChatUser> pending = split.Item2;
            if (pending.Count <= 0)
            {
                return;
            }

            List<ChatUser> resolved = owner.keyLogger._9u245vFzEZTsjLsCIeZqsewESlo(pending);
            LogDebug(Format(Module.q<string>(502658383), (object)resolved.Count));
            kept.AddRange(resolved);
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }

        internal static bool IsQueueReady(PageQueue queue)
        {
            return queue._IqbLfwMgmf78qP5a1DLphnxThZH();
        }

        internal static bool IsQueueRunning(PageQueue queue)
        {
            return queue._G9gw88x7JQHYhL7vuoahWoVoiuf();
        }

        internal static string GetSourceTitle(ChatMessageSource source)
        {
            return source._kVFBg4p82oLLd5uMQM2VZgrKrJN();
        }

        internal static string Concat(string first, string second)
        {
            return first + second;
        }

        internal static void LogDebug(string message)
        {
            Log.Debug(message);
        }

        internal static void LogError(string message)
        {
            Log.Error(message);
        }

        internal static string GetSourceName(ChatMessageSource source)
        {
            return source._TaEZrfz4Xhs5VGySUdHf8qOKA6b();
        }

        internal static string Format(string format, object first, object second)
        {
            return string.Format(format, first, second);
        }

        internal static string Format(string format, object arg)
        {
            return string.Format(format, arg);
        }
    }
}
