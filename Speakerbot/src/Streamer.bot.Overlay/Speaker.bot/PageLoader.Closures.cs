using System;
using System.Threading.Tasks;
using Serilog;
using Twitch.Common.Enums;

public partial class PageLoader
{
	private sealed partial class IdFilter
	{
		internal bool MatchesId(Character character)
		{
			return string.Equals(character.Id, Target.Id);
		}
	}

	private sealed class NameMatchFilter
	{
		public string ExpectedName;

		internal bool MatchesName(SpeechProfile profile)
		{
			return string.Equals(profile.Name, ExpectedName, StringComparison.CurrentCultureIgnoreCase);
		}
	}

	private sealed class PhraseMatcher
	{
		public string Prefix;

		internal bool MatchesPrefix(ChatToken token)
		{
			return token.Source.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase);
		}
	}

	private sealed class ExactNameFilter
	{
		public string ExpectedExactName;

		internal bool MatchesExactName(SpeechProfile profile)
		{
			return string.Equals(profile.Name, ExpectedExactName, StringComparison.CurrentCultureIgnoreCase);
		}
	}

	private sealed class PendingWorker
	{
		public PageLoader Service;
		public bool IsRetry;

		internal async Task<bool> RefreshTokenAsync()
		{
			Speaker.bot.Models.OAuthTokens result;
			string error = null;
			try
			{
				result = await Service.authClient.RefreshAsync(Service.accountToken);
			}
			catch (ClosedSocketException ex)
			{
				Log.Error(ex, Module.q<string>(-466714418) + ex.Message);
				if (!IsRetry)
				{
					Service.SignInFailed?.Invoke(Service, new StatusEventArgs(Module.p<string>(1699563842), Module.p<string>(217511988), true));
				}
				return false;
			}

			if (result == null)
			{
				Service.Close();
				Service.SignInFailed?.Invoke(Service, new StatusEventArgs(Module.r<string>(1208049032), Module.t<string>(837742628), true));
				return false;
			}

			if (!Service.authClient.Validate(result, ref error, Service._scopes))
			{
				Service.Close();
				Service.SignInFailed?.Invoke(Service, new StatusEventArgs(Module.s<string>(-1754529018), error, true));
				return false;
			}

			Service.accountToken = result;
			Service.tokenReceivedHandler?.Invoke(Service, Service.accountToken);
			return true;
		}
	}

	private async Task<Viewer> LoadViewerAsync(string id, string display, string login, ViewerRole role)
	{
		if (string.IsNullOrEmpty(id))
		{
			throw new ArgumentOutOfRangeException(Module.t<string>(257560593));
		}

		if (string.IsNullOrEmpty(display))
		{
			var viewer = await ExecuteAsync<ChatMessage2>(() => _api.GetViewerAsync(id)).ConfigureAwait(false);
			display = viewer?.Display ?? throw new ArgumentNullException(Module.r<string>(-1885840179));
		}

		var res = new ChatMessage2
		{
			Id = id,
			Name = login,
			Display = display,
			Role = role,
			Subscribed = _subscriberIds.Contains(id.ToString())
		};
		return AddViewer(res);
	}
}
