using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm
{
	private void InitializeLayout()
	{
		source.MessageLogged += this.LogPair;
		source.SignInFailed += this.OnTwitchSignInFailed;
		source.RewardAdded += this.OnThumbnailAdded;
		source.RewardRemoved += this.RemoveThumbnailItem;
		source.PageLoaded += this.OnPreviewRequested;
		this.pubSubReconnectButton.Click += this.OnPubSubReconnectClick;
		this.chatReconnectButton.Click += this.OnChatReconnectClick;
		this.eventSubReconnectButton.Click += this.OnEventSubReconnectClick;
		this.twitchConnectButton.Click += this.OnTwitchConnectClick;
		source.EventSubConnected += this.OnEventSubConnected;
		this.twitchLogOutButton.Click += this.OnTwitchLogOutClick;
		source.StatusChanged += this.OnChatClosed;
		source.EventSubClosed += this.OnEventSubClosed;
		source.PubSubClosed += this.OnPubSubClosed;
		source.ChatConnected += this.OnChatConnected;
		this.pubSubReconnectButton.Enabled = false;
		this.eventSubReconnectButton.Enabled = false;
		this.chatReconnectButton.Enabled = false;
		this.titleLabel.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 12f, FontStyle.Bold);
		this.detailLabel.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 8f);
		this.previewBox.Image = AppResources.ImageAsset3;
		this.previewBox.Refresh();
	}

	private void UnwireEvents()
	{
		source.MessageLogged -= this.LogPair;
		source.RewardAdded -= this.OnThumbnailAdded;
		source.SignInFailed -= this.OnTwitchSignInFailed;
		source.RewardRemoved -= this.RemoveThumbnailItem;
		source.PageLoaded -= this.OnPreviewRequested;
		source.EventSubConnected -= this.OnEventSubConnected;
		source.StatusChanged -= this.OnChatClosed;
		source.EventSubClosed -= this.OnEventSubClosed;
		source.PubSubClosed -= this.OnPubSubClosed;
		source.ChatConnected -= this.OnChatConnected;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private Bitmap DownloadThumbnail(string url)
	{
		Bitmap result;
		try
		{
			int width = 48;
			int height = 48;
			WebResponse webResponse = WebRequest.Create(url).GetResponse();
			try
			{
				Stream stream = webResponse.GetResponseStream();
				try
				{
					Rectangle destRect = new Rectangle(0, 0, width, height);
					Image image = Image.FromStream(stream);
					Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
					bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
					using (Graphics innerGraphics = Graphics.FromImage(bitmap))
					{
						using (GraphicsPath path = new GraphicsPath())
						{
							using (ImageAttributes attributes = new ImageAttributes())
							{
								innerGraphics.SmoothingMode = SmoothingMode.HighQuality;
								innerGraphics.CompositingQuality = CompositingQuality.HighQuality;
								innerGraphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
								innerGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
								path.AddEllipse(0, 0, width, height);
								innerGraphics.SetClip(path, CombineMode.Replace);
								attributes.SetWrapMode(WrapMode.TileFlipXY);
								innerGraphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
							}
						}
					}
					result = bitmap;
					return result;
				}
				finally
				{
					if (stream != null)
					{
						((IDisposable)stream).Dispose();
					}
				}
			}
			finally
			{
				if (webResponse != null)
				{
					((IDisposable)webResponse).Dispose();
				}
			}
		}
		catch (Exception)
		{
			LogError("Invalid Avatar Link!");
			result = AppResources.ImageAsset3;
		}
		return result;
	}

	private void OnThumbnailAdded(object sender, Character e)
	{
		ItemAddState addState = new ItemAddState();
		addState.form = this;
		addState.state = sender;
		addState.target = e;
		if (this.InvokeRequired)
		{
			Action action = new Action(addState.Execute);
			this.BeginInvoke(action);
			return;
		}
		SpeechListViewItem item = new SpeechListViewItem(addState.target);
		this.rewardListView.Items.Add(item);
	}

	private void RemoveThumbnailItem(object sender, Character e)
	{
		ItemRemoveState removeState = new ItemRemoveState();
		removeState.form = this;
		removeState.state = sender;
		removeState.target = e;
		if (this.InvokeRequired)
		{
			this.BeginInvoke(new Action(removeState.Execute));
			return;
		}
		foreach (object item in this.rewardListView.Items)
		{
			SpeechListViewItem lv = (SpeechListViewItem)item;
			if (!(lv.Entry != removeState.target))
			{
				RemoveEventItem(lv, true);
				return;
			}
		}
	}

	private void OnPreviewRequested(object sender, Account e)
	{
		ImageLoader loader = new ImageLoader();
		loader.form = this;
		loader.source = e;
		this.BeginInvoke(new Action(loader.LoadImage));
	}

	private void OnTwitchSignInFailed(object sender, StatusEventArgs e)
	{
		LogError(GetStatusMessage(e));
		if (!IsStatusError(e))
		{
			return;
		}
		MessageBox.Show(GetStatusMessage(e), GetStatusTitle(e), MessageBoxButtons.OK, MessageBoxIcon.Hand);
		base.BeginInvoke(new Action(this.EnableTwitchConnectButton));
	}

	private void OnPubSubConnected(object sender, EventArgs e)
	{
		base.BeginInvoke(new Action(this.EnablePubSubReconnectButton));
	}

	private void QueueDisablePubSubReconnectButton(object sender, EventArgs e)
	{
		base.BeginInvoke(new Action(this.DisablePubSubReconnectButton));
	}

	private void OnPubSubClosed(object sender, PageLoader.SpeakerStatus e)
	{
		ProgressState progress = new ProgressState();
		progress.config = e;
		progress.owner = this;
		base.BeginInvoke(new Action(progress.ShowPubSubClosed));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnPubSubCountdownTick(object sender, EventArgs e)
	{
		if (!pubSubCountdownRunning)
		{
			return;
		}
		this.pubSubCountdownSeconds--;
		this.pubSubReconnectButton.Text = String.Format(Module.s<string>(-115591459), this.pubSubCountdownSeconds);
		if (this.pubSubCountdownSeconds > 0)
		{
			return;
		}
		this.StopPubSubCountdown();
	}

	private void OnEventSubConnected(object sender, EventArgs e)
	{
		base.BeginInvoke(new Action(this.EnableEventSubReconnectButton));
	}

	private void QueueDisableEventSubReconnectButton(object sender, EventArgs e)
	{
		base.BeginInvoke(new Action(this.DisableEventSubReconnectButton));
	}

	private void OnEventSubClosed(object sender, PageLoader.SpeakerStatus e)
	{
		SaveState save = new SaveState();
		save.Source = e;
		save.Form = this;
		base.BeginInvoke(new Action(save.ShowEventSubClosed));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnEventSubCountdownTick(object sender, EventArgs e)
	{
		if (!eventSubCountdownRunning)
		{
			return;
		}
		this.eventSubCountdownSeconds--;
		this.eventSubReconnectButton.Text = String.Format(Module.p<string>(-1175434589), this.eventSubCountdownSeconds);
		if (this.eventSubCountdownSeconds > 0)
		{
			return;
		}
		this.StopEventSubCountdown();
	}

	private void OnChatConnected(object sender, EventArgs e)
	{
		base.BeginInvoke(new Action(this.EnableChatReconnectButton));
	}

	private void QueueDisableChatReconnectButton(object sender, EventArgs e)
	{
		base.BeginInvoke(new Action(this.DisableChatReconnectButton));
	}
}
