/*
 * Turns control commands from discovery messages into changes to the speech service, the settings
 * and the viewer repository. The command name picks one switch branch, which reads its fields from
 * the JSON payload, changes shared state, may log through RaiseMessageLogged, and returns. Many
 * branches take an "enable" or "disable" value and change a setting only when it differs, so a
 * repeated command neither logs nor writes again. A command name that matches no case falls
 * through the switch and does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class PageLoader
{
	private void OnCommandReceived(object sender, DiscoveryMessage command)
	{
		JObject payload = command.Payload;
		// Command names are matched as exact, case-sensitive strings.
		switch(command.Message)
		{
			case "skip":
				RaiseMessageLogged("Chat", "Skipping the current message");
				// Only the message now playing is stopped; the queue and the Enabled flag are left
				// alone.
				speechService.StopSpeaking();
				return;
			case "resume":
			case "enable":
				RaiseMessageLogged("Chat", "Speaker enabled");
				settings.Enabled = true;
				return;
			case "pause":
			case "disable":
				RaiseMessageLogged("Chat", "Speaker disabled");
				// The queue is cleared before the current message is stopped, so nothing queued is
				// left to play once the speaker is off.
				speechService.ClearQueue();
				speechService.StopSpeaking();
				settings.Enabled = false;
				return;
			case "clear":
				RaiseMessageLogged("Chat", "Queue cleared");
				speechService.ClearQueue();
				return;
			case "start":
				RaiseMessageLogged("Chat", "Speech started");
				// This resumes the speech service but does not change settings.Enabled.
				speechService.Resume();
				return;
			case "stop":
				// Stop acts and logs only while something is being spoken; otherwise it does
				// nothing.
				if(speechService.IsSpeaking)
				{
					RaiseMessageLogged("Speech", "Speech stopped");
					speechService.StopSpeaking();
				}
				return;
			case "speak.chat":
			{
				if(!HasKey(payload, "state")) return;
				string state = ReadJsonString(GetJsonToken(payload, "state"));
				// State values other than "enable" and "disable", and a missing "state" key, leave
				// the setting as it is.
				if(state == "disable")
				{
					if(settings.events.Speak)
					{
						RaiseMessageLogged("Speech", "Reading the chat disabled");
						settings.events.Speak = false;
					}
					return;
				}
				if(state == "enable")
				{
					if(!settings.events.Speak)
					{
						RaiseMessageLogged("Speak", "Reading the chat enabled");
						settings.events.Speak = true;
					}
				}
				return;
			}
			case "everything":
			{
				if(!HasKey(payload, "state")) return;
				string state = ReadJsonString(GetJsonToken(payload, "state"));
				if(state == "enable")
				{
					if(!settings.SayEverything) settings.SayEverything = true;
					return;
				}
				if(state == "disable")
				{
					// SayEverything is turned off only when at least one speaking command exists;
					// with an empty speakingCommands list it stays on.
					if(settings.speakingCommands.Count != 0) settings.SayEverything = false;
				}
				return;
			}
			case "permissions":
			{
				var permissions = new Dictionary<string, UserRoles>
				{
					{ "on.fmon.hogesu.speech.readthechat.itteiunlocked.beta", UserRoles.Moderator },
					{ "on.fmon.hogesu.speech.readthechat.viewerunlocked.beta", UserRoles.Subscriber },
					{ "on.fmon.hogesu.speech.readthechat.vipunlocked.beta", UserRoles.Vip },
					{ "on.fmon.hogesu.speech.readthechat.regularunlocked.beta", UserRoles.Regular },
					{ "on.fmon.hogesu.speech.readthechat.allviewers.beta", UserRoles.Viewer }
				};
				// Each permission key is handled on its own, and keys missing from the payload are
				// skipped. For example, a payload with only the viewerunlocked key set to
				// "disable", while Permissions holds Subscriber, clears just the Subscriber bit.
				foreach(var permission in permissions)
				{
					if(!HasKey(payload, permission.Key)) continue;
					string state = ReadJsonString(GetJsonToken(payload, permission.Key));
					if(state == "disable")
					{
						if((settings.Permissions & permission.Value) == 0) continue;
						RaiseMessageLogged("Permissions", string.Concat("Permission ", permission.Key, " disabled"));
						settings.Permissions &= ~permission.Value;
						continue;
					}
					if(state == "enable")
					{
						// The check needs every bit of the role to be set already, so a partly set
						// flag is still enabled and logged.
						if((settings.Permissions & permission.Value) == permission.Value) continue;
						RaiseMessageLogged("Speech", string.Concat("Permission ", permission.Key, " enabled"));
						settings.Permissions |= permission.Value;
					}
				}
				return;
			}
			case "viewer.voice":
			{
				string mode = ReadJsonString(GetJsonToken(payload, "mode"));
				string login = ToText(GetJsonToken(payload, "user"));
				int? viewerId = GetJsonToken(payload, "fmon").Value<int?>();
				Viewer viewer = null;
				// When both are given, the numeric id wins over the login.
				if(viewerId.HasValue)
					viewer = _viewerRepository.FindViewerById(viewerId.ToString());
				else if(!IsTextEmpty(login))
					viewer = _viewerRepository.FindViewerByDisplayName(login);
				if(viewer == null) return;
				// A mode of "add" in any letter case marks the viewer as ignored; any other mode
				// clears the ignored flag.
				_viewerRepository.SetIgnored(viewer, string.Equals(mode, "add", StringComparison.OrdinalIgnoreCase));
				return;
			}
			case "ignoredvoices.profile":
			{
				string profileName = ReadJsonString(GetJsonToken(payload, "profile"));
				// "none" in any case clears the profile. Other names must match exactly, and an
				// unknown name leaves the current profile unchanged.
				if(string.Equals(profileName, "none", StringComparison.CurrentCultureIgnoreCase))
				{
					settings.IgnoredVoicesProfile = null;
					return;
				}
				SpeechProfile profile = settings.ignoredVoicesProfiles.FirstOrDefault(p => p.Name == profileName);
				if(profile == null) return;
				settings.IgnoredVoicesProfile = profile.Id;
				return;
			}
			case "voice.settings":
			{
				string setting = payload.Value<string>("setting");
				if(IsTextEmpty(setting)) return;
				if(setting == "sticky")
				{
					settings.StickyRandomVoice = payload.Value<bool>("value");
					return;
				}
				// Apart from "sticky", only "alias" is handled, and it needs both a user and an
				// alias.
				if(setting != "alias") return;
				string user = payload.Value<string>("user");
				string alias = payload.Value<string>("alias");
				if(IsTextEmpty(user)) return;
				if(IsTextEmpty(alias)) return;
				Viewer viewer = _viewerRepository.FindViewerByDisplayName(user);
				if(viewer == null) return;
				_viewerRepository.SetNickname(viewer, alias);
				return;
			}
			case "voice.restore":
			{
				string action = payload.Value<string>("action");
				string user = payload.Value<string>("user");
				if(IsTextEmpty(action)) return;
				if(IsTextEmpty(user)) return;
				if(action != "restore") return;
				// The lock keeps the speaker, voice and viewer updates together while state is
				// saved.
				lock(syncLock)
				{
					Viewer viewer = _viewerRepository.FindViewerByDisplayName(user);
					if(viewer != null && viewer.LastVoice != null)
					{
						// A new speaker named "voice:" plus the viewer's name gets the viewer's
						// last voice and becomes their voice.
						DeviceModel voiceUser = speakers.AddSpeaker(string.Concat("voice:", viewer.Name));
						speakers.AddVoice(voiceUser, viewer.LastVoice);
						viewer.Voice = voiceUser.Id;
						RaiseMessageLogged("voices", string.Concat("Restored the voice of ", viewer.Name, " to ", voiceUser.Name));
						_viewerRepository.SaveState();
					}
				}
				return;
			}
			case "speak":
			{
				string tag = ReadJsonString(GetJsonToken(payload, "tag"));
				string voiceName = ReadJsonString(GetJsonToken(payload, "voice"));
				string input = ReadJsonString(GetJsonToken(payload, "input"));
				bool filter = HasKey(payload, "filter") && payload.Value<bool>("filter");
				if(IsTextEmpty(tag)) return;
				if(IsTextEmpty(voiceName)) return;
				if(IsTextEmpty(input)) return;
				// When TryFilterBadWords returns true, the message is dropped.
				if(filter && TryFilterBadWords(ref input)) return;
				DeviceModel voiceUser = speakers.FindSpeakerByName(voiceName);
				if(voiceUser == null) return;
				// A voice preset is picked at random from the named speaker, and nothing is spoken
				// if it has none.
				VoicePreset voice = voiceUser.GetRandomVoice();
				if(voice == null) return;
				Guid? audioDevice = RandomTokenGenerator.CoalesceGuid(voiceUser.AudioDevice, settings.textToSpeech.DeviceGuid);
				var report = new SummaryReport { Target = voice, Suffix = tag, Label = input };
				try
				{
					speechService.SpeakText(input, voice, audioDevice, report);
				}
				catch(SuffixedException)
				{
					// Only SuffixedException is caught; the failure goes to both the debug log and
					// the chat log.
					LogDebug(string.Concat(voice.Name, " was unable to speak ", tag));
					RaiseMessageLogged("Chat", string.Concat(voice.Name, " was unable to speak ", tag));
				}
				return;
			}
		}
	}
}
