/*
 * Async state machines that each enable one text-to-speech voice on MainForm2 (AllaVel, IBM
 * Watson, Azure). The first call checks that the voice can be enabled and that the credential text
 * boxes hold values, copies those values into settings.Tts and awaits a boolean task from
 * catalog2. A true result adds the voice to settings.Tts.EnabledVoices and to the form's
 * voiceTypes, disables that voice's control and enables PlayButton. An OperationException is shown
 * in a message box and logged, and settings._egGDc8ck9GckEaraDtPxkr36mxi() then runs either way.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Serilog;
using Speaker.Enums;

public partial class MainForm2 : Form
{
	private partial struct AllaVelSpeakStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// State 0 means resuming after the await, so the checks are skipped; any other value
		/// starts from the beginning.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			MainForm2 form = _E7isA9gckaj0k2sHbedLz9412Dy;
			try
			{
				bool proceed = true;
				// If AllaVel is already in voiceTypes, the machine finishes silently with no
				// message. A blank username or password shows a message instead. Otherwise both
				// values are stored in settings before the await.
				if (num != 0)
				{
					if (form.voiceTypes.Contains(VoiceType.AllaVel))
					{
						proceed = false;
					}
					else if (string.IsNullOrEmpty(form._ifj70po1veS6bC5gwd8UKP29Dac.Text) || string.IsNullOrEmpty(form._zFzQHZkOxDTP60jammZua6FYt5I.Text))
					{
						MessageBox.Show("Please login to AllaVel in Settings to use that voice.", "Authentication", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						proceed = false;
					}
					else
					{
						form.settings.Tts.AllaVelUsername = form._ifj70po1veS6bC5gwd8UKP29Dac.Text;
						form.settings.Tts.AllaVelPassword = form._zFzQHZkOxDTP60jammZua6FYt5I.Text;
					}
				}
				if (proceed)
				{
					try
					{
						TaskAwaiter<bool> taskAwaiter;
						if (num != 0)
						{
							// If the task has already completed, the code runs on in this same
							// call without suspending.
							taskAwaiter = form.catalog2._HcEF4juRo7ibzPCCK64fI2Ucyx3().GetAwaiter();
							if (!taskAwaiter.IsCompleted)
							{
								// Storing State 0 and the awaiter lets the next MoveNext resume
								// here. The builder calls MoveNext again when the task completes.
								num = State = 0;
								awaiter = taskAwaiter;
								Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
								return;
							}
						}
						else
						{
							// On resume, the stored awaiter is taken and the field is cleared.
							// State returns to -1 while the code runs.
							taskAwaiter = awaiter;
							awaiter = default(TaskAwaiter<bool>);
							num = State = -1;
						}
						// A false result changes nothing. GetResult rethrows any exception from
						// the task.
						if (taskAwaiter.GetResult())
						{
							form.settings.Tts.EnabledVoices.Add(VoiceType.AllaVel);
							form._YRJximjZbMemXNe1fjCcka1Aeln.Enabled = false;
							form.voiceTypes.Add(VoiceType.AllaVel);
							form.PlayButton.Enabled = true;
						}
					}
					catch (OperationException ex)
					{
						MessageBox.Show(ex.Message, "Synthesis Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						form.AddLogEntry("voice_sample", ex.Message, null);
						Log.Error("Synthesis error testing voice: {@exception}", ex);
					}
					// Runs after a true result, a false result or a handled OperationException. It
					// is skipped when the first-entry checks stop the machine or when any other
					// exception is thrown.
					form.settings._egGDc8ck9GckEaraDtPxkr36mxi();
				}
			}
			catch (Exception exception)
			{
				// Exceptions other than OperationException end the machine (State -2) and pass to
				// the AsyncVoidMethodBuilder, so no caller awaits them.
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
	}

	[StructLayout(LayoutKind.Auto)]
	private struct EnableVoiceStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// 0 while suspended at the await, -2 once finished. Any other value means the next
		/// MoveNext starts from the beginning.
		/// </summary>
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public MainForm2 Form;

		/// <summary>
		/// Holds the pending awaiter only while State is 0.
		/// </summary>
		private TaskAwaiter<bool> awaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			MainForm2 form = Form;
			try
			{
				bool proceed = true;
				// Watson requires only one non-empty text box and copies nothing into settings.
				// The num check skips this test on resume.
				if (num != 0 && string.IsNullOrEmpty(form._PAigOWJJChYtIpHwB5r0iAjBEHx.Text))
				{
					MessageBox.Show("Please login to IBM Watson in Settings to use that voice.", "Authentication", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					proceed = false;
				}
				if (proceed)
				{
					try
					{
						TaskAwaiter<bool> taskAwaiter;
						if (num != 0)
						{
							// Same await and resume pattern as the AllaVel machine, using a
							// different catalog2 method.
							taskAwaiter = form.catalog2._FFbYvCjQBCzg9BzhKz2feeJ4LWE().GetAwaiter();
							if (!taskAwaiter.IsCompleted)
							{
								num = State = 0;
								awaiter = taskAwaiter;
								Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
								return;
							}
						}
						else
						{
							taskAwaiter = awaiter;
							awaiter = default(TaskAwaiter<bool>);
							num = State = -1;
						}
						if (taskAwaiter.GetResult())
						{
							form.settings.Tts.EnabledVoices.Add(VoiceType.Watson);
							form.voiceTypes.Add(VoiceType.Watson);
							form.PlayButton.Enabled = true;
							form._A26DHjghub8xA5hAmNsfmOts3pr.Enabled = false;
						}
					}
					catch (OperationException ex)
					{
						MessageBox.Show(ex.Message, "Synthesis Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						form.AddLogEntry("voice_sample", ex.Message, null);
						Log.Error("Synthesis error testing voice: {@exception}", ex);
					}
					form.settings._egGDc8ck9GckEaraDtPxkr36mxi();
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

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct AzureSpeakStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public MainForm2 Form;

		private TaskAwaiter<bool> awaiter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			MainForm2 form = Form;
			try
			{
				bool proceed = true;
				if (num != 0)
				{
					// Returns without any message when Azure is already in voiceTypes.
					if (form.voiceTypes.Contains(VoiceType.Azure))
					{
						proceed = false;
					}
					else if (string.IsNullOrEmpty(form._qrCIx3QpbTBBlH8zaeWdGEfc56B.Text) || string.IsNullOrEmpty(form._I4lm5sBHxHk7FTRE0OO9H7oznqE.Text))
					{
						MessageBox.Show("Please login to Azure Cognitive Services in Settings to use that voice.", "Authentication", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						proceed = false;
					}
					else
					{
						// The subscription key and region are both required, and they are stored
						// before the await.
						form.settings.Tts.AzureSubscriptionKey = form._qrCIx3QpbTBBlH8zaeWdGEfc56B.Text;
						form.settings.Tts.AzureServiceRegion = form._I4lm5sBHxHk7FTRE0OO9H7oznqE.Text;
					}
				}
				if (proceed)
				{
					try
					{
						TaskAwaiter<bool> taskAwaiter;
						if (num != 0)
						{
							taskAwaiter = form.catalog2._5hXNvo8Dc2Y7WutIHd7fZ4I3bjc().GetAwaiter();
							if (!taskAwaiter.IsCompleted)
							{
								num = State = 0;
								awaiter = taskAwaiter;
								Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
								return;
							}
						}
						else
						{
							taskAwaiter = awaiter;
							awaiter = default(TaskAwaiter<bool>);
							num = State = -1;
						}
						// On true, Azure is recorded in both settings and voiceTypes, and its
						// control is disabled.
						if (taskAwaiter.GetResult())
						{
							form.settings.Tts.EnabledVoices.Add(VoiceType.Azure);
							form._Eibqr1lpdcpqFFzaW1dNfgILF3X.Enabled = false;
							form.voiceTypes.Add(VoiceType.Azure);
							form.PlayButton.Enabled = true;
						}
					}
					catch (OperationException ex)
					{
						MessageBox.Show(ex.Message, "Synthesis Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						form.AddLogEntry("voice_sample", ex.Message, null);
						Log.Error("Synthesis error testing voice: {@exception}", ex);
					}
					form.settings._egGDc8ck9GckEaraDtPxkr36mxi();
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

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private partial struct _6wDOlbIp05TYzdktkhY7Kq8ffif : IAsyncStateMachine
	{
		/// <summary>
		/// Same fields as the other machines: State, the void-method Builder, the owning Form and
		/// the pending awaiter.
		/// </summary>
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public MainForm2 Form;

		private TaskAwaiter<bool> awaiter;
	}
}
