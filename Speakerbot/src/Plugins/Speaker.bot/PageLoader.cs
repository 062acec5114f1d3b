using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Serilog;

public partial class PageLoader {
    [MethodImpl(MethodImplOptions.NoInlining)]
	private void ProcessVoiceCommand(object sender, ReceivedMessage received)
	{
		var command = received.Message;
		var payload = received.Payload;

		if (command == Module.t<string>(-138674725) || command == Module.t<string>(-1364848847))
		{
			ShowNotification(Module.r<string>(-1143726919), Module.q<string>(1959311252));
			settings.Enabled = true;
		}
		else if (command == Module.s<string>(-2123006393) || command == Module.t<string>(-1761505231))
		{
			ShowNotification(Module.p<string>(-946639411), Module.t<string>(-878205294));
			messageStore.Clear();
			messageStore.Skip();
			settings.Enabled = false;
		}
		else if (command == Module.t<string>(848055116))
		{
			ShowNotification(Module.r<string>(-1143726919), Module.q<string>(-1260208568));
			messageStore.Resume();
		}
		else if (command == Module.t<string>(-1012666421))
		{
			ShowNotification(Module.r<string>(-1143726919), Module.q<string>(1741504189));
			messageStore.Pause();
		}
		else if (command == Module.t<string>(512421925))
		{
			ShowNotification(Module.s<string>(-1189953066), Module.t<string>(483469208));
			messageStore.Clear();
		}
		else if (command == Module.p<string>(230459240))
		{
			if (messageStore.IsSpeaking)
			{
				ShowNotification(Module.q<string>(434604434), Module.q<string>(325729591));
				messageStore.Skip();
			}
		}
		else if (command == Module.t<string>(593614850))
		{
			if (!payload.ContainsKey(Module.p<string>(64304881)))
			{
				return;
			}
			var state = (string)payload[Module.q<string>(-239227202)];
			if (state == Module.t<string>(-1761505231))
			{
				if (settings.events.Speak)
				{
					ShowNotification(Module.q<string>(434604434), Module.r<string>(1219105787));
					settings.events.Speak = false;
				}
			}
			else if (state == Module.s<string>(-1216026334))
			{
				if (!settings.events.Speak)
				{
					ShowNotification(Module.r<string>(-1143726919), Module.t<string>(492252193));
					settings.events.Speak = true;
				}
			}
		}
		else if (command == Module.t<string>(-1348299612))
		{
			var roles = new Dictionary<string, ChatterRoles>
			{
				{ Module.p<string>(1056685909), ChatterRoles.Moderator },
				{ Module.p<string>(1456190769), ChatterRoles.Subscriber },
				{ Module.q<string>(-375449854), ChatterRoles.Vip },
				{ Module.s<string>(1847652904), ChatterRoles.Regular },
				{ Module.r<string>(-1966528340), ChatterRoles.Viewer }
			};
			foreach (var role in roles)
			{
				if (!payload.ContainsKey(role.Key))
				{
					continue;
				}
				var state = (string)payload[role.Key];
				if (state == Module.s<string>(1284898916))
				{
					if ((settings.Permissions & role.Value) == 0)
					{
						continue;
					}
					ShowNotification(Module.r<string>(-1143726919), Module.t<string>(-1704102535) + role.Key + Module.s<string>(-585806872));
					settings.Permissions &= ~role.Value;
				}
				else if (state == Module.t<string>(-138674725))
				{
					if ((settings.Permissions & role.Value) != 0)
					{
						continue;
					}
					ShowNotification(Module.t<string>(-1130578313), Module.s<string>(2017855388) + role.Key + Module.p<string>(228138832));
					settings.Permissions |= role.Value;
				}
			}
		}
		else if (command == Module.q<string>(1428410122))
		{
			if (!payload.ContainsKey(Module.r<string>(6002049)))
			{
				return;
			}
			var mode = (string)payload[Module.t<string>(-1285723169)];
			if (mode == Module.q<string>(-572731716))
			{
				if (!settings.SayEverything)
				{
					settings.SayEverything = true;
				}
			}
			else if (mode == Module.s<string>(134873734) && settings.speakingCommands.Count != 0)
			{
				settings.SayEverything = false;
			}
		}
		else if (command == Module.s<string>(1628381482))
		{
			var value = (string)payload[Module.q<string>(1428410122)];
			var userName = payload[Module.s<string>(-1570228704)]?.ToString();
			var userId = payload[Module.q<string>(1203780451)]?.Value<int?>();
			ChatUser user = null;
			if (userId.HasValue)
			{
				user = keyLogger.FindUserById(userId.ToString());
			}
			else if (!string.IsNullOrEmpty(userName))
			{
				user = keyLogger.FindUser(userName);
			}
			if (user == null)
			{
				return;
			}
			keyLogger.SetIgnored(user, string.Equals(value, Module.q<string>(2088539165), StringComparison.OrdinalIgnoreCase));
		}
		else if (command == Module.s<string>(-382632419))
		{
			var matcher = new ProfileNameMatcher { NameToMatch = (string)payload[Module.t<string>(-1602739878)] };
			if (string.Equals(matcher.NameToMatch, Module.q<string>(1312655294), StringComparison.CurrentCultureIgnoreCase))
			{
				settings.IgnoredVoicesProfile = null;
				return;
			}
			var profile = settings.ignoredVoicesProfiles.FirstOrDefault(matcher.IsNameMatch);
			if (profile != null)
			{
				settings.IgnoredVoicesProfile = profile.Id;
			}
		}
		else if (command == Module.r<string>(-183666556))
		{
			var userName = (string)payload[Module.r<string>(-2072852128)];
			var profileName = (string)payload[Module.r<string>(-1543489881)];
			var text = (string)payload[Module.p<string>(-1258692404)];
			var filterWords = payload.ContainsKey(Module.q<string>(591180156)) && payload.Value<bool>(Module.t<string>(-835798583));
			if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(profileName) || string.IsNullOrEmpty(text))
			{
				return;
			}
			if (filterWords && ContainsBlockedWord(ref text))
			{
				return;
			}
			var profile = voiceResolver.GetProfile(profileName);
			if (profile == null)
			{
				return;
			}
			var voice = profile.GetRandomVoice();
			if (voice == null)
			{
				return;
			}
			var audioDevice = GuidHelper.CoalesceGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);
			var context = new VoiceContext
			{
				Voice = voice,
				UserName = userName,
				Message = text
			};
			try
			{
				messageStore.Enqueue(text, voice, audioDevice, context);
			}
			catch (SpeechException)
			{
				Log.Error(voice.Name + Module.r<string>(1389853102) + userName);
				ShowNotification(Module.q<string>(-933641416), voice.Name + Module.q<string>(-606787379) + userName);
			}
		}
		else if (command == Module.t<string>(355723819))
		{
			var action = payload.Value<string>(Module.p<string>(-2094200705));
			if (string.IsNullOrEmpty(action))
			{
				return;
			}
			if (action == Module.q<string>(-1736758342))
			{
				settings.StickyRandomVoice = payload.Value<bool>(Module.q<string>(516303599));
			}
			else if (action == Module.p<string>(981996286))
			{
				var userName = payload.Value<string>(Module.q<string>(1809558138));
				var voiceName = payload.Value<string>(Module.q<string>(-736187423));
				if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(voiceName))
				{
					return;
				}
				var user = keyLogger.FindUser(userName);
				if (user == null)
				{
					return;
				}
				keyLogger.SetVoice(user, voiceName);
			}
		}
		else if (command == Module.s<string>(1248105844))
		{
			var mode = payload.Value<string>(Module.s<string>(-2053241352));
			var userName = payload.Value<string>(Module.t<string>(-1958542801));
			if (string.IsNullOrEmpty(mode) || mode != Module.q<string>(1312597917) || string.IsNullOrEmpty(userName))
			{
				return;
			}
			lock (voiceLock)
			{
				var user = keyLogger.FindUser(userName);
				if (user == null)
				{
					return;
				}
				if (user.LastVoice != null)
				{
					var lastVoice = voiceResolver.FindProfile(Module.r<string>(-1058581114) + user.Name);
					voiceResolver.ApplyVoice(lastVoice, user.LastVoice);
					user.Voice = lastVoice.Id;
					ShowNotification(Module.q<string>(-933641416), Module.s<string>(62809126) + user.Name + Module.t<string>(169547740) + lastVoice.Name);
					keyLogger.Save();
				}
			}
		}
	}
}
