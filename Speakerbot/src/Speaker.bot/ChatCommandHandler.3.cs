/*
 * Two async state machines run the chat handler's start and stop sequences, working on the
 * handler's shared fields. The refresh machine does the start sequence in order. It loads or
 * creates the alternate-text source and applies the header and footer, then runs a check and
 * fetches the chat session. It then raises the started event, awaits the run task, waits for the
 * three loops together and finally builds a five-minute reconnect timer. The shutdown machine
 * removes that timer, then disconnects, closes and connects the three sockets in that order, each
 * only when its own test passes. Each MoveNext saves its pending awaiter in a field and sets a
 * state number so it can resume at the right step; -2 marks completion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using Serilog;

public partial class ChatCommandHandler
{
    [StructLayout(LayoutKind.Auto)]
    private struct RefreshStateMachine : IAsyncStateMachine
    {
        public int state;

        public AsyncTaskMethodBuilder builder;

        public ChatCommandHandler owner;

        /// <summary>
        /// Matters only when the built text is empty: if true, the refresh ends at once without
        /// running any check.
        /// </summary>
        public bool hasPending;

        /// <summary>
        /// Used for both check states 0 and 1, because both checks return a Task&lt;bool&gt;.
        /// </summary>
        private TaskAwaiter<bool> loadAwaiter;

        private ConfiguredTaskAwaitable<ChatSession>.ConfiguredTaskAwaiter pageAwaiter;

        private TaskAwaiter taskAwaiter;

        private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter configuredAwaiter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IAsyncStateMachine.MoveNext()
        {
            ChatCommandHandler handler = owner;
            // Each later block tests this captured value, so a resumed call skips every step that
            // already finished.
            int resumeState = state;
            TaskAwaiter<bool> checkAwaiter = default(TaskAwaiter<bool>);
            ConfiguredTaskAwaitable<ChatSession>.ConfiguredTaskAwaiter sessionAwaiter = default(ConfiguredTaskAwaitable<ChatSession>.ConfiguredTaskAwaiter);
            TaskAwaiter runAwaiter = default(TaskAwaiter);
            ConfiguredTaskAwaitable.ConfiguredTaskAwaiter loopsAwaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
            try
            {
                if (resumeState < 0)
                {
                    // Cleared on every fresh start; shutdown later sets it to its forceReload
                    // argument.
                    handler.isDisposed = false;
                    // If the registry has no alternate-text entry, a new empty source takes its
                    // place, so the lines below never see a null source.
                    if (!handler._dhYbOxz3t4rbRzsWQrptb6Csn4p.TryGet(GuidRegistry.AlternateText, out handler._pendingMessage))
                    {
                        handler._pendingMessage = new AlternateTextSource();
                    }
                    handler._pendingMessage.AppendText(handler._settings.Header);
                    handler._pendingMessage.AppendFooter(handler._settings.Footer);

                    int checkState;
                    // Non-empty text runs CheckAsyncFlag(false) (state 1); empty text with no
                    // pending work runs CheckAsync (state 0); empty text with pending work
                    // completes without a check.
                    if (!string.IsNullOrEmpty(handler._pendingMessage.BuildText()))
                    {
                        checkAwaiter = handler.CheckAsyncFlag(false).GetAwaiter();
                        checkState = 1;
                    }
                    else if (!hasPending)
                    {
                        checkAwaiter = handler.CheckAsync().GetAwaiter();
                        checkState = 0;
                    }
                    else
                    {
                        state = -2;
                        builder.SetResult();
                        return;
                    }

                    if (!checkAwaiter.IsCompleted)
                    {
                        state = checkState;
                        loadAwaiter = checkAwaiter;
                        builder.AwaitUnsafeOnCompleted(ref checkAwaiter, ref this);
                        return;
                    }
                }
                else if (resumeState <= 1)
                {
                    checkAwaiter = loadAwaiter;
                    loadAwaiter = default(TaskAwaiter<bool>);
                    // Set back to -1 while running, so a later suspension is not mistaken for the
                    // earlier one.
                    state = -1;
                }

                if (resumeState <= 1)
                {
                    // A false check ends the refresh successfully, leaving CurrentSession,
                    // IsEnabled and the loops untouched.
                    if (!checkAwaiter.GetResult())
                    {
                        state = -2;
                        builder.SetResult();
                        return;
                    }
                    Log.Information(Module.p<string>(2037205655));
                    // ConfigureAwait(false) lets the rest of the refresh continue on a thread-pool
                    // thread instead of the captured context.
                    sessionAwaiter = handler.RunAsync<ChatSession>(new Func<Task<ChatSession>>(handler.GetChatStateAsync)).ConfigureAwait(false).GetAwaiter();
                    if (!sessionAwaiter.IsCompleted)
                    {
                        state = 2;
                        pageAwaiter = sessionAwaiter;
                        builder.AwaitUnsafeOnCompleted(ref sessionAwaiter, ref this);
                        return;
                    }
                }
                else if (resumeState == 2)
                {
                    sessionAwaiter = pageAwaiter;
                    pageAwaiter = default(ConfiguredTaskAwaitable<ChatSession>.ConfiguredTaskAwaiter);
                    state = -1;
                }

                if (resumeState <= 2)
                {
                    // Stored before logging and before the event, so subscribers read the new
                    // session from the handler.
                    handler.CurrentSession = sessionAwaiter.GetResult();
                    Log.Information(Module.s<string>(373651809) + handler.CurrentSession.ToText() + Module.s<string>(-198239460));
                    handler.IsEnabled = true;
                    // Copying the delegate to a local prevents an unsubscribe between the null
                    // test and the call from causing a null invocation.
                    EventHandler<ChatSession> started = handler.sessionStarted;
                    if (started != null)
                    {
                        started(handler, handler.CurrentSession);
                    }
                    // The run task is created only once, so a repeated refresh awaits the same
                    // task; if it has already finished, the await continues straight away.
                    if (handler.runTask == null)
                    {
                        handler.runTask = Task.Run(new Func<Task>(handler.StopAsync));
                    }
                    runAwaiter = handler.runTask.GetAwaiter();
                    if (!runAwaiter.IsCompleted)
                    {
                        state = 3;
                        taskAwaiter = runAwaiter;
                        builder.AwaitUnsafeOnCompleted(ref runAwaiter, ref this);
                        return;
                    }
                }
                else if (resumeState == 3)
                {
                    runAwaiter = taskAwaiter;
                    taskAwaiter = default(TaskAwaiter);
                    state = -1;
                }

                if (resumeState <= 3)
                {
                    runAwaiter.GetResult();
                    // All three loops run at the same time, and the refresh resumes only after
                    // every one has ended; a fault in any of them is rethrown by GetResult and
                    // faults the refresh task.
                    loopsAwaiter = Task.WhenAll(new List<Task>
                    {
                        handler.ProcessMessagesAsync(),
                        handler.CheckTimeoutAsync(),
                        handler.KeepAliveAsync()
                    }).ConfigureAwait(false).GetAwaiter();
                    if (!loopsAwaiter.IsCompleted)
                    {
                        state = 4;
                        configuredAwaiter = loopsAwaiter;
                        builder.AwaitUnsafeOnCompleted(ref loopsAwaiter, ref this);
                        return;
                    }
                }
                else
                {
                    loopsAwaiter = configuredAwaiter;
                    configuredAwaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
                    state = -1;
                }

                loopsAwaiter.GetResult();
                handler._2oW9Zfoy1uP11eZd2Vw3iIFvCJs = new System.Timers.Timer();
                // 5 minutes converts to 300000 ms.
                handler._2oW9Zfoy1uP11eZd2Vw3iIFvCJs.Interval = TimeSpan.FromMinutes(5.0).TotalMilliseconds;
                handler._2oW9Zfoy1uP11eZd2Vw3iIFvCJs.Elapsed += new ElapsedEventHandler(handler.OnReconnectTimerElapsed);
            }
            catch (Exception ex)
            {
                // Exceptions are stored on the returned task rather than thrown to whoever calls
                // MoveNext.
                state = -2;
                builder.SetException(ex);
                return;
            }
            state = -2;
            builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            // Hands the boxed machine to the builder so continuations resume this same instance.
            builder.SetStateMachine(stateMachine);
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct ShutdownStateMachine : IAsyncStateMachine
    {
        public int state;

        public AsyncTaskMethodBuilder Builder;

        public ChatCommandHandler owner;

        /// <summary>
        /// Passed to isDisposed and to each of the three socket calls.
        /// </summary>
        public bool forceReload;

        /// <summary>
        /// One field is enough because at most one of the three awaits is pending at any moment.
        /// </summary>
        private TaskAwaiter awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            ChatCommandHandler handler = owner;
            int resumeState = state;
            TaskAwaiter stepAwaiter = default(TaskAwaiter);
            try
            {
                if (resumeState < 0)
                {
                    handler.isDisposed = forceReload;
                    // The handler is unsubscribed before the timer is stopped and disposed, so no
                    // Elapsed callback reaches it afterward. Nulling the field means a second
                    // shutdown skips this block and a later refresh creates a new timer.
                    if (handler._2oW9Zfoy1uP11eZd2Vw3iIFvCJs != null)
                    {
                        UnsubscribeElapsed(handler._2oW9Zfoy1uP11eZd2Vw3iIFvCJs, new ElapsedEventHandler(handler.OnReconnectTimerElapsed));
                        StopTimer(handler._2oW9Zfoy1uP11eZd2Vw3iIFvCJs);
                        DisposeComponent(handler._2oW9Zfoy1uP11eZd2Vw3iIFvCJs);
                        handler._2oW9Zfoy1uP11eZd2Vw3iIFvCJs = null;
                    }
                    // Each socket step has its own test; when a test fails, that step is skipped
                    // and the next one runs.
                    if (IsHealthy(handler._socketEvents))
                    {
                        stepAwaiter = GetTaskAwaiter(handler.DisconnectAsync(forceReload));
                        if (!stepAwaiter.IsCompleted)
                        {
                            state = 0;
                            awaiter = stepAwaiter;
                            Builder.AwaitUnsafeOnCompleted(ref stepAwaiter, ref this);
                            return;
                        }
                        stepAwaiter.GetResult();
                    }
                }
                else if (resumeState == 0)
                {
                    stepAwaiter = awaiter;
                    awaiter = default(TaskAwaiter);
                    state = -1;
                    // Rethrows any failure from DisconnectAsync, which goes to the catch and skips
                    // the close and connect steps.
                    stepAwaiter.GetResult();
                }

                if (resumeState <= 0)
                {
                    if (IsSourceRunning(handler._secondarySocket))
                    {
                        stepAwaiter = GetTaskAwaiter(handler.CloseAsync(forceReload));
                        if (!stepAwaiter.IsCompleted)
                        {
                            state = 1;
                            awaiter = stepAwaiter;
                            Builder.AwaitUnsafeOnCompleted(ref stepAwaiter, ref this);
                            return;
                        }
                        stepAwaiter.GetResult();
                    }
                }
                else if (resumeState == 1)
                {
                    stepAwaiter = awaiter;
                    awaiter = default(TaskAwaiter);
                    state = -1;
                    stepAwaiter.GetResult();
                }

                if (resumeState <= 1)
                {
                    if (IsRefreshDue(handler._tertiarySocket))
                    {
                        stepAwaiter = GetTaskAwaiter(handler.ConnectAsync(forceReload));
                        if (!stepAwaiter.IsCompleted)
                        {
                            state = 2;
                            awaiter = stepAwaiter;
                            Builder.AwaitUnsafeOnCompleted(ref stepAwaiter, ref this);
                            return;
                        }
                        stepAwaiter.GetResult();
                    }
                }
                else
                {
                    stepAwaiter = awaiter;
                    awaiter = default(TaskAwaiter);
                    state = -1;
                    stepAwaiter.GetResult();
                }

                // Reached only when every step that ran finished without error; if one fails,
                // IsEnabled and the pending message stay as they were.
                handler.IsEnabled = false;
                handler._pendingMessage = null;
            }
            catch (Exception ex)
            {
                state = -2;
                Builder.SetException(ex);
                return;
            }
            // Completes the task successfully; from state -2 the machine never resumes again.
            state = -2;
            Builder.SetResult();
        }
    }
}
