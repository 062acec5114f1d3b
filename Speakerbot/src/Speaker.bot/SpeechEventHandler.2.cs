/*
 * Syncs stored reward choices with a remotely fetched follower list, and resolves viewers by name.
 * Both viewer lookups check the local endpoint first, then fetch remotely and pass any result
 * through UpdateViewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public partial class SpeechEventHandler {
	private async Task RefreshRewardsAsync() {
		List<FollowerInfo> followers = await ExecuteAsync(new Func<Task<List<FollowerInfo>>>(GetFollowersAsync)).ConfigureAwait(false);
		// An empty fetch returns early, so settings.Refresh is skipped and nothing changes.
		if (followers.Count <= 0) {
			return;
		}
		foreach (FollowerInfo item in followers) {
			ItemCursor cursor = new ItemCursor();
			cursor.Session = item;
			// The first stored Choice for which cursor.MatchesSessionId returns true is used.
			Choice reward = settings.Current.Rewards.FirstOrDefault(new Func<Choice, bool>(cursor.MatchesSessionId));
			if (reward == null) {
				// New choices start not ignored, not speaking input, with Voice set to Guid.Empty
				// rather than null.
				reward = new Choice() { Id = item.GetId(), Name = item.GetName(), Cost = item.GetCost(), UserInput = item.GetUserInputRequired(), Ignored = false, SayInput = false, Voice = new Nullable<Guid>(Guid.Empty) };
				settings.Current.Rewards.Add(reward);
				RewardAdded?.Invoke(this, reward);
			} else {
				// Existing choices keep Ignored, SayInput and Voice; only name, cost and input
				// flag are overwritten.
				reward.Name = item.GetName();
				reward.Cost = item.GetCost();
				reward.UserInput = item.GetUserInputRequired();
				statusChangedHandler?.Invoke(this, reward);
			}
		}
		settings.Refresh();
	}
	
	private async Task<Viewer> ResolveViewerAsync(string name) {
		LoadContext context = new LoadContext();
		context.Client = this;
		context.Name = name;
		Viewer viewer = endpoint.GetViewer(context.Name);
		if (viewer != null) {
			return viewer;
		}
		Viewer2 found = await ExecuteAsync(new Func<Task<Viewer2>>(context.FetchAsync)).ConfigureAwait(false);
		if (found == null) {
			return null;
		}
		// Callers receive whatever UpdateViewer returns, not the fetched Viewer2.
		return endpoint.UpdateViewer(found, true);
	}
	
	private async Task<Viewer> LookupViewerAsync(string name) {
		NamedLookupRequest request = new NamedLookupRequest();
		request.Client = this;
		request.Name = name;
		Viewer viewer = endpoint.GetViewerByUserName(request.Name);
		if (viewer != null) {
			return viewer;
		}
		Viewer2 found = await ExecuteAsync(new Func<Task<Viewer2>>(request.LookupAsync)).ConfigureAwait(false);
		if (found == null) {
			return null;
		}
		return endpoint.UpdateViewer(found, true);
	}
}
