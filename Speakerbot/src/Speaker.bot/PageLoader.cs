using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

public partial class PageLoader
{
    private partial struct LoadRewardsMachine : IAsyncStateMachine
    {
        /// <summary>
        /// Each call advances the reward sync. On first entry (State not 0) it starts the fetch
        /// through ExecuteAsync. If the fetch is still running, it stores the awaiter in the
        /// struct, sets State to 0 and returns; the builder calls MoveNext again once the task
        /// completes, and that call takes the else branch.
        /// </summary>
        void IAsyncStateMachine.MoveNext()
        {
            int state = State;
            PageLoader loader = Parent;
            try
            {
                ConfiguredTaskAwaitable<List<CustomReward>>.ConfiguredTaskAwaiter awaiter;
                if (state != 0)
                {
                    // ConfigureAwait(false) means the code after the await is not sent back to a
                    // captured context, so the settings changes and the RewardAdded and
                    // RewardUpdated handlers run wherever the fetch completes.
                    awaiter = loader.ExecuteAsync<List<CustomReward>>(new Func<Task<List<CustomReward>>>(loader.GetBadgesAsync)).ConfigureAwait(false).GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        State = 0;
                        Awaiter = awaiter;
                        Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = Awaiter;
                    // Clearing the stored awaiter drops its task reference. State -1 marks the
                    // machine as running again before the result is read.
                    Awaiter = default(ConfiguredTaskAwaitable<List<CustomReward>>.ConfiguredTaskAwaiter);
                    State = -1;
                }

                List<CustomReward> rewards = awaiter.GetResult();
                // An empty list skips both the loop and the Save, so settings are written only
                // when at least one reward came back.
                if (rewards.Count > 0)
                {
                    foreach (CustomReward item in rewards)
                    {
                        // A new filter per reward holds that reward for the FirstOrDefault
                        // predicate. Only the first matching entry in settings.Data.Rewards is
                        // found, so any later duplicate is never touched.
                        IdFilter filter = new IdFilter();
                        filter.Target = item;
                        Character reward = loader.settings.Data.Rewards.FirstOrDefault(new Func<Character, bool>(filter.MatchesId));
                        if (reward == null)
                        {
                            // Only Id, Name, Cost and UserInput come from the fetched reward. A
                            // new entry starts with Ignored and SayInput false and Guid.Empty as
                            // its voice, then is added to settings and announced through
                            // RewardAdded.
                            reward = new Character
                            {
                                Id = GetId(filter.Target),
                                Name = GetName(filter.Target),
                                Cost = GetCost(filter.Target),
                                UserInput = GetUserInput(filter.Target),
                                Ignored = false,
                                SayInput = false,
                                Voice = Guid.Empty
                            };
                            loader.settings.Data.Rewards.Add(reward);
                            loader.RewardAdded?.Invoke(loader, reward);
                        }
                        else
                        {
                            // An existing entry keeps its Id, Ignored, SayInput and Voice. Only
                            // cost, name and the user-input flag are refreshed, and RewardUpdated
                            // fires for every match even when no value changed.
                            reward.Cost = GetCost(filter.Target);
                            reward.Name = GetName(filter.Target);
                            reward.UserInput = GetUserInput(filter.Target);
                            loader.RewardUpdated?.Invoke(loader, reward);
                        }
                    }

                    // Save runs once after the whole loop. If any step above throws, Save is
                    // skipped and the exception reaches the returned task through the catch.
                    loader.settings.Save();
                }
            }
            catch (Exception exception)
            {
                // State -2 marks the machine finished. The exception is stored on the builder's
                // task and rethrown to whoever awaits it.
                State = -2;
                Builder.SetException(exception);
                return;
            }

            State = -2;
            Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }

        internal static string GetId(CustomReward reward)
        {
            return reward.GetId();
        }

        internal static string GetName(CustomReward reward)
        {
            return reward.GetName();
        }

        internal static int GetCost(CustomReward reward)
        {
            return reward.GetCost();
        }

        internal static bool GetUserInput(CustomReward reward)
        {
            return reward.GetUserInput();
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private struct CheckPendingMachine : IAsyncStateMachine
    {
        public int State;

        public AsyncTaskMethodBuilder<bool> Builder;

        public PageLoader Parent;

        public bool IsModerator;

        private TaskAwaiter<bool> Awaiter;

        /// <summary>
        /// Starts worker.SaveAsync on the thread pool and keeps that task in loader.pendingCheck
        /// while it runs. It then awaits a continuation of that task and returns its bool.
        /// </summary>
        void IAsyncStateMachine.MoveNext()
        {
            int state = State;
            PageLoader loader = Parent;
            bool result;
            try
            {
                TaskAwaiter<bool> awaiter;
                if (state != 0)
                {
                    PendingWorker worker = new PendingWorker();
                    worker.Service = Parent;
                    worker.IsModerator = IsModerator;
                    // Task.Run with a Func<Task<bool>> returns a Task<bool> that stands for the
                    // inner async work, so pendingCheck finishes only when SaveAsync finishes.
                    loader.pendingCheck = Task.Run<bool>(new Func<Task<bool>>(worker.SaveAsync));
                    // The continuation delegate is created on first use, stored in a static field
                    // and reused on later calls. ContinueWith produces a Task<Task<bool>>, which
                    // Unwrap flattens to Task<bool>. The continuation is scheduled on
                    // TaskScheduler.Default with RunContinuationsAsynchronously.
                    awaiter = loader.pendingCheck.ContinueWith<Task<bool>>(ContinuationCache.TrueTaskFunc ?? (ContinuationCache.TrueTaskFunc = new Func<Task<bool>, Task<bool>>(ContinuationCache.Instance.PassResult)), default(CancellationToken), TaskContinuationOptions.RunContinuationsAsynchronously, DefaultScheduler()).Unwrap<bool>().GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        State = 0;
                        Awaiter = awaiter;
                        Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = Awaiter;
                    Awaiter = default(TaskAwaiter<bool>);
                    State = -1;
                }

                bool checkResult = awaiter.GetResult();
                // The stored task is cleared only after GetResult returns. An exception jumps
                // straight to the catch and leaves pendingCheck set.
                loader.pendingCheck = null;
                result = checkResult;
            }
            catch (Exception exception)
            {
                State = -2;
                Builder.SetException(exception);
                return;
            }

            State = -2;
            Builder.SetResult(result);
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }

        internal static TaskScheduler DefaultScheduler()
        {
            return TaskScheduler.Default;
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private struct SendTextMachine : IAsyncStateMachine
    {
        public int State;

        public AsyncTaskMethodBuilder Builder;

        public PageLoader Parent;

        public string Text;

        private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter Awaiter;

        /// <summary>
        /// Sends Text through loader.clientSocket, then completes or faults the returned task with
        /// the outcome of that send.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IAsyncStateMachine.MoveNext()
        {
            int state = State;
            PageLoader loader = Parent;
            try
            {
                ConfiguredTaskAwaitable.ConfiguredTaskAwaiter awaiter;
                if (state != 0)
                {
                    awaiter = WrapAwaitable(SendMessageAsync(loader.clientSocket, FormatText(Module.t<string>(-323862756), '\u0001', Text, '\u0001')), false).GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        State = 0;
                        Awaiter = awaiter;
                        Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = Awaiter;
                    Awaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
                    State = -1;
                }

                // GetResult returns nothing here. It rethrows any failure from SendMessageAsync so
                // the catch can fault the task.
                awaiter.GetResult();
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

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }

        /// <summary>
        /// These helpers only forward their arguments: one to string.Format, one to the client's
        /// SendMessageAsync, and one to ConfigureAwait with the flag given.
        /// </summary>
        internal static string FormatText(string format, object first, object second, object third)
        {
            return string.Format(format, first, second, third);
        }

        internal static Task SendMessageAsync(ChatClient client, string message)
        {
            return client.SendMessageAsync(message);
        }

        internal static ConfiguredTaskAwaitable WrapAwaitable(Task task, bool continueOnCapturedContext)
        {
            return task.ConfigureAwait(continueOnCapturedContext);
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct ConfigureAwaitWrapper : IAsyncStateMachine
    {
        public int State;

        public AsyncTaskMethodBuilder Builder;

        public ChatEventKind Kind;

        public PageLoader Parent;

        public string Text;

        private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter Awaiter;

        /// <summary>
        /// Kind chooses the call: ChatEventKind.Action goes through PublishAsync, and any other
        /// kind goes through SendAsync. States 0 and 1 record which branch suspended, but both
        /// resume the same way because each awaits the same awaiter type.
        /// </summary>
        void IAsyncStateMachine.MoveNext()
        {
            int state = State;
            PageLoader loader = Parent;
            try
            {
                ConfiguredTaskAwaitable.ConfiguredTaskAwaiter awaiter;
                // Any state other than 0 or 1, including the initial one, falls through to the
                // Kind check and starts a new call.
                if (state == 0 || state == 1)
                {
                    awaiter = Awaiter;
                    Awaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
                    State = -1;
                }
                else if (Kind == ChatEventKind.Action)
                {
                    // Passing false to ConfigureAwait2 lets the resumed code run without returning
                    // to a captured context. The same holds for the SendAsync branch below.
                    awaiter = ConfigureAwait2(loader.PublishAsync(Text), false).GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        State = 0;
                        Awaiter = awaiter;
                        Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = ConfigureAwait2(loader.SendAsync(Text), false).GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        State = 1;
                        Awaiter = awaiter;
                        Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }

                // This line is reached either right after a send that completed without suspending
                // or after a resume. It rethrows any failure of the chosen call into the catch
                // below.
                awaiter.GetResult();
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
    }
}
