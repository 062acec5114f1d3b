using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private Bitmap LoadThumbnail(string url)
	{
		Bitmap result;
		int width = 48;
		int height = 48;
		try
		{
			using (WebResponse webResponse = WebRequest.Create(url).GetResponse())
			{
				using (Stream stream = webResponse.GetResponseStream())
				{
					Rectangle destRect = new Rectangle(0, 0, width, height);
					Image image = Image.FromStream(stream);
					Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
					bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
					using (Graphics graphics = Graphics.FromImage(bitmap))
					{
						using (GraphicsPath graphicsPath = new GraphicsPath())
						{
							using (ImageAttributes imageAttributes = new ImageAttributes())
							{
								graphics.SmoothingMode = SmoothingMode.HighQuality;
								graphics.CompositingQuality = CompositingQuality.HighQuality;
								graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
								graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
								graphicsPath.AddEllipse(0, 0, width, height);
								graphics.SetClip(graphicsPath, CombineMode.Replace);
								imageAttributes.SetWrapMode(WrapMode.TileFlipXY);
								graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
							}
						}
					}
					result = bitmap;
				}
			}
		}
		catch (Exception)
		{
			Console.Write("CreateBitmapImage threw an exception.");
			result = AppResources._nxOyj7LT3MnwCyW9WDW79jT6cuI;
		}
		return result;
	}

	private void OnPageProgress(object sender, Choice e)
	{
		PageSelectionCapture capture = new PageSelectionCapture();
		capture.Bot = this;
		capture.Payload = sender;
		capture._28rxES4cqzaQ2sXrjU62WIpsicD = e;
		if (this.InvokeRequired)
		{
			this.Invoke(new Action(capture.Dispatch));
			return;
		}
		VoiceListItem item = new VoiceListItem(capture._28rxES4cqzaQ2sXrjU62WIpsicD);
		this.itemList.Items.Add(item);
	}

	private void OnPageSelected(object sender, Choice e)
	{
		_FUKeMfTcoj4B1XEoyBoLCtlY76B capture = new _FUKeMfTcoj4B1XEoyBoLCtlY76B();
		capture.Bot = this;
		capture.Payload = sender;
		capture.Target = e;
		if (this.InvokeRequired)
		{
			this.Invoke(new Action(capture.Notify));
			return;
		}
		foreach (VoiceListItem item in this.itemList.Items)
		{
			if (item.Model != capture.Target)
			{
				continue;
			}
			this.AddListItem(item, true);
			return;
		}
	}

	private void OnPageRemoved(object sender, ChatterSnapshot e)
	{
		ImageViewUpdater capture = new ImageViewUpdater();
		capture._y2sDIdvR1W2ZB16Qr6i8aaiakde = this;
		capture.Pending = e;
		this.Invoke(new Action(capture.Refresh));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnLoadFailed(object sender, ErrorEventArgs e)
	{
		ListBindingHandler capture = new ListBindingHandler();
		capture._LyVSTWAA6Ba6tuXfLEFFeecTXX5A = this;
		capture.Target = sender;
		capture.Binder = e;
		if (this.InvokeRequired)
		{
			this.Invoke(new Action(capture.Bind));
			return;
		}
		Console.Write(e.ExceptionTitle);
		if (!e.EnableMessageButton)
		{
			return;
		}
		if (this._9ttBCPykoPA9gATobf84GubWBqu == null)
		{
			this._9ttBCPykoPA9gATobf84GubWBqu = new MessageDialog();
			this._9ttBCPykoPA9gATobf84GubWBqu.ShowCountdownDialog(this, e.description, e.ExceptionTitle, MessageBoxIcon.Hand, 10);
			this._9ttBCPykoPA9gATobf84GubWBqu = null;
		}
		this.exitButton.Text = "Message Enabled";
		this.exitButton.Enabled = true;
	}

	private void OnRefreshRequested(object sender, EventArgs e)
	{
		this.Invoke(new Action(this._ccTduPnRqBXxxtTnZGFaZC09fzC));
	}

	private void OnStopRequested(object sender, EventArgs e)
	{
		this.Invoke(new Action(this._LfhWRf37D9lK7WhNBbCNbHBoVDf));
	}

	private void OnPageAdded(object sender, SpeechEventHandler.DisconnectedEventArgs e)
	{
		PageAddCapture capture = new PageAddCapture();
		capture._j8rALL2xx8XGRnyADInHMM20zXz = this;
		capture.ViewState = e;
		this.Invoke(new Action(capture.Initialize));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void TickCloseCountdown(object sender, EventArgs e)
	{
		if (!this._cZOFdrUE02H04IPEK65I20Sp6NB)
		{
			return;
		}
		this.reconnectCount--;
		this.closeButton2.Text = string.Format("Mic Off: {0}", this.reconnectCount);
		if (this.reconnectCount <= 0)
		{
			this.StopRefreshTimer();
		}
	}

	private void OnSaved(object sender, EventArgs e)
	{
		this.Invoke(new Action(this._F7kLcNlcXNbgdqEsezgNPCUdgQD));
	}

	private void OnReset(object sender, EventArgs e)
	{
		this.Invoke(new Action(this._tX6bDjaaZrK2IsyEr6s8lR3iU4j));
	}

	private void OnSelectionChanged(object sender, SpeechEventHandler.DisconnectedEventArgs e)
	{
		PageChangeCapture capture = new PageChangeCapture();
		capture.ViewState = e;
		capture.Owner = this;
		this.Invoke(new Action(capture._7iVVYEsVNAmrsISmpct2C9yurFi));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void TickCancelCountdown(object sender, EventArgs e)
	{
		if (!this.refreshEnabled)
		{
			return;
		}
		this._G7MLuuN0H5CY2ETIB8O4oJKUmB--;
		this._l6tiDuWodr6JOpdFG5JE15DaqmM.Text = string.Format("Message On: {0}", this._G7MLuuN0H5CY2ETIB8O4oJKUmB);
		if (this._G7MLuuN0H5CY2ETIB8O4oJKUmB <= 0)
		{
			this.ReleaseRefreshTimer();
		}
	}

	private void OnPageOpened(object sender, EventArgs e)
	{
		this.Invoke(new Action(this._QNJfLePE9k5MLZJLKsXeN8r10KD));
	}

	private void OnPageLoaded(object sender, EventArgs e)
	{
		this.Invoke(new Action(this._zIVN2Jdg6kDiK8jvJKDGruDkBhD));
	}

	private void OnTimeoutWarning(object sender, SpeechEventHandler.DisconnectedEventArgs e)
	{
		PageCompleteCapture capture = new PageCompleteCapture();
		capture.ViewState = e;
		capture._NA53QwMLbey5jkHF6PT6DfXJa3P = this;
		this.Invoke(new Action(capture.Initialize));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void TickRetryCountdown(object sender, EventArgs e)
	{
		if (!this.pollEnabled)
		{
			return;
		}
		this.maxItems--;
		this.disconnectButton.Text = string.Format("{0}", this.maxItems);
		if (this.maxItems <= 0)
		{
			this.ReleasePollTimer();
		}
	}

	private void DetachPageEvents()
	{
		this.activationHelper.LogMessage -= this._FLkLHAsS6TlGL5YRsyerAdY0aO;
		this.activationHelper.Cleared -= this.OnStopRequested;
		this.activationHelper.Refreshed -= this.OnRefreshRequested;
		this.activationHelper.Saved -= this.OnSaved;
		this.activationHelper.Closed -= this.OnReset;
		this.activationHelper._SPHSHZOAReNPTiWR0FUyeFbKAOl -= this.OnPageSelected;
		this.activationHelper.StatusChanged2 -= this.OnPageRemoved;
		this.activationHelper._ll5oFhZOJyZitxBdzOjRUNvHSkf -= this.OnLoadFailed;
		this.activationHelper.Connected -= this.OnPageOpened;
		this.activationHelper._gsEKEDBW9GncpqINMAM2magg9QQ -= this.OnPageLoaded;
		this.activationHelper._4C5Ho0lL6UOZM9F3t8MaGfdFIGT -= this.OnSelectionChanged;
		this.activationHelper._Sgzf4IcHAHKuHFkjjoWnLI8c34H -= this.OnPageProgress;
		this.activationHelper._2m1A3Sg8Q4IEL1zIw4KeO2SbKEIA -= this.OnPageAdded;
		this.activationHelper.TimeoutWarning -= this.OnTimeoutWarning;
	}

	private void StopRefreshTimer()
	{
		if (this.refreshTimer != null)
		{
			this.refreshTimer.Tick -= this.TickCloseCountdown;
			this.refreshTimer.Stop();
			this.refreshTimer.Dispose();
			this.refreshTimer = null;
		}
		this._cZOFdrUE02H04IPEK65I20Sp6NB = false;
	}
}
