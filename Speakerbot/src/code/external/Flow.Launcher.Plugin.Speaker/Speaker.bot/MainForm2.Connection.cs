/*
 * Connects the Streamlabs connection client to this form. Button and checkbox handlers pass work
 * to hi or write settings. SubscribeEvents attaches handlers to the client's events and sets up
 * the buttons, icon and label fonts, and UnsubscribeEvents removes every client handler it added
 * but leaves the button handlers attached. Server added and removed events keep the eventList
 * entries in step with the client, and FetchIcon turns a downloaded image into a round 48x48 icon.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm2 : Form
{
	/// <summary>
	/// Connecting is not done inline; the work is handed to hi as an Action with this form.
	/// </summary>
	private void OnConnectClicked(object sender, EventArgs e)
	{
		hi(this, new Action(_4CWmMcU50pBFGW6euzl32DO0spE));
	}

	private void OnDisconnectClicked(object sender, EventArgs e)
	{
		// Disconnect goes through hi in the same way as connect.
		hi(this, new Action(_i8DO81Xae2TQKRPH4Dp06NZff9j));
	}

	private void AutoConnectChanged(object sender, EventArgs e)
	{
		// The new setting comes from ff applied to the checkbox that raised the event, so this
		// handler only works when wired to a CheckBox.
		settings.streamlabs.AutoConnect = ff((CheckBox)sender);
	}

	private void AutoReconnectChanged(object sender, EventArgs e)
	{
		settings.streamlabs.AutoReconnect = ff((CheckBox)sender);
		// Turning auto-reconnect off also stops discovery's reconnect timer; turning it on does
		// not start that timer here.
		if (!settings.streamlabs.AutoReconnect)
		{
			discovery.StopReconnectTimer();
		}
	}

	/// <summary>
	/// Pair this with UnsubscribeEvents, because C# events keep duplicate handlers and a second
	/// call would make each client event reach these handlers twice.
	/// </summary>
	private void SubscribeEvents()
	{
		connectionClient._wJQPaAnCmTUe7e7n5fmcLCw4XEJ += LogTupleMessage;
		connectionClient._Z2k4C98uo9XDRC5miCq2OjtqRBe += OnConnectionError;
		connectionClient._X5DoJCPAXRvwVKAs0CEoSG6Yuyq += OnReconnecting;
		connectionClient._1MwA0jN2in9cRl6v5bHgqOKbdcl += OnStatusChanged;
		fg(settingsButton, new EventHandler(OnClosingCheck));
		eo(playButton, false);
		eo(disconnectButton2, false);
		eo(connectButton, false);
		// The icon box starts with the same resource image that FetchIcon returns on failure.
		hk(iconBox, ImageResources._5Q8CvgiCpAfSDGZoMPcF2DfLI9eb);
		hl(iconBox);
		connectionClient._yL2D8omdqsB4vGEaj5IXVzcv4kU += OnServerRemoved;
		connectionClient._DFc7RSexiUAduaUdHyUCu6Ne4H6 += OnConnectionStateChanged;
		connectionClient._QXw9XHXbyPBCrxWf9tPbh1LurvYA += HandleItemSelected;
		connectionClient._saVg4KKlPMHBnizpNa3H5aqHY1d += OnServerAdded;
		fg(helpButton, new EventHandler(OnLoadRequested));
		connectionClient._OkiMdzxDIsEyhdhQIKFYFc0I91q += OnConnected;
		connectionClient._auK8gTza4d62SLpCHM7kvqtC16AA += HandleCancelClick;
		connectionClient.Reconnecting += HandleRowActivated;
		// Both labels get fonts built from the same base expression, 12 pt bold for the title and
		// 8 pt for the detail.
		hp(titleLabel, ho(hn(hm()), 12f, FontStyle.Bold));
		hp(detailLabel, hu(hn(hm()), 8f));
		fg(playButton, new EventHandler(OnRefreshRequested));
		connectionClient._ur8drcuT5HrDk6qZJ7RizLiAAJo += _kXAbor06KHpe64Cf2fKulZy9ONm;
		connectionClient._DJ4S1oy4U3gMuRQaSTERP380gup += HandleEditClick;
		connectionClient._OZxVE2GHjJNKsdQ3wwz0dvslsI += HandleRefreshClick;
		fg(disconnectButton2, new EventHandler(OnSaveRequested));
		fg(connectButton, new EventHandler(OnDeleteRequested));
	}

	private void UnsubscribeEvents()
	{
		connectionClient._wJQPaAnCmTUe7e7n5fmcLCw4XEJ -= LogTupleMessage;
		connectionClient._saVg4KKlPMHBnizpNa3H5aqHY1d -= OnServerAdded;
		connectionClient._ur8drcuT5HrDk6qZJ7RizLiAAJo -= _kXAbor06KHpe64Cf2fKulZy9ONm;
		connectionClient._DJ4S1oy4U3gMuRQaSTERP380gup -= HandleEditClick;
		connectionClient._Z2k4C98uo9XDRC5miCq2OjtqRBe -= OnConnectionError;
		connectionClient._yL2D8omdqsB4vGEaj5IXVzcv4kU -= OnServerRemoved;
		connectionClient._auK8gTza4d62SLpCHM7kvqtC16AA -= HandleCancelClick;
		connectionClient.Reconnecting -= HandleRowActivated;
		connectionClient._OZxVE2GHjJNKsdQ3wwz0dvslsI -= HandleRefreshClick;
		connectionClient._DFc7RSexiUAduaUdHyUCu6Ne4H6 -= OnConnectionStateChanged;
		connectionClient._OkiMdzxDIsEyhdhQIKFYFc0I91q -= OnConnected;
		connectionClient._X5DoJCPAXRvwVKAs0CEoSG6Yuyq -= OnReconnecting;
		connectionClient._1MwA0jN2in9cRl6v5bHgqOKbdcl -= OnStatusChanged;
		connectionClient._QXw9XHXbyPBCrxWf9tPbh1LurvYA -= HandleItemSelected;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private Bitmap FetchIcon(string url)
	{
		// Every icon is drawn at a fixed 48x48 size.
		int width = 48;
		int height = 48;
		try
		{
			using (WebResponse response = WebRequest.Create(url).GetResponse())
			using (Stream stream = response.GetResponseStream())
			{
				// The destination rectangle covers the whole bitmap, so any source size is
				// stretched to fit; a 256x128 image is squashed to 48x48 and its aspect ratio is
				// lost.
				Rectangle rect = new Rectangle(0, 0, width, height);
				Image image = Image.FromStream(stream);
				// A new 32bpp ARGB bitmap starts fully transparent, so pixels outside the clip
				// stay see-through.
				Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
				using (Graphics graphics = Graphics.FromImage(bitmap))
				using (GraphicsPath path = new GraphicsPath())
				using (ImageAttributes attributes = new ImageAttributes())
				{
					graphics.SmoothingMode = SmoothingMode.HighQuality;
					graphics.CompositingQuality = CompositingQuality.HighQuality;
					graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
					graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
					// Clipping to the ellipse inscribed in the bitmap gives a circular icon.
					path.AddEllipse(0, 0, width, height);
					graphics.SetClip(path, CombineMode.Replace);
					// TileFlipXY keeps bilinear sampling at the image edges from blending in
					// outside pixels and leaving a border.
					attributes.SetWrapMode(WrapMode.TileFlipXY);
					graphics.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
				}
				return bitmap;
			}
		}
		catch (Exception)
		{
			// Any failure, from the network or from an unreadable image, is logged and replaced by
			// the built-in resource image.
			hg(Module.t<string>(86812824));
			return ImageResources._5Q8CvgiCpAfSDGZoMPcF2DfLI9eb;
		}
	}

	private void OnServerAdded(object sender, Character server)
	{
		InvokeAttachClosure closure = new InvokeAttachClosure();
		closure.form = this;
		closure.argument = sender;
		closure.handler = server;
		// When iu() is true, the closure carries the arguments into hi and this call returns;
		// otherwise a VoiceItem is added directly.
		if (iu())
		{
			hi(this, new Action(closure.InvokeAttach));
			return;
		}
		VoiceItem item = new VoiceItem(closure.handler);
		fx(et(eventList), item);
	}

	private void OnServerRemoved(object sender, Character server)
	{
		ConnectionClosure closure = new ConnectionClosure();
		closure.form = this;
		closure.argument = sender;
		closure.handler = server;
		if (iu())
		{
			hi(this, new Action(closure.InvokeDetach));
			return;
		}
		// This is a linear search. Only the first item whose field matches the removed server
		// under != is passed to AddListItem with true. If no item matches, nothing changes.
		IEnumerator enumerator = eu(et(eventList));
		try
		{
			while (ew(enumerator))
			{
				VoiceItem item = (VoiceItem)ev(enumerator);
				if (item._e4oTPxaRKEP4uK8zBcDsh3PWLmB != closure.handler)
				{
					continue;
				}
				AddListItem(item, true);
				return;
			}
		}
		finally
		{
			// The finally block disposes the enumerator on both the early return and the normal
			// end of the loop.
			if (enumerator is IDisposable disposable)
			{
				disposable.Dispose();
			}
		}
	}

	private void OnConnectionStateChanged(object sender, PageQueue queue)
	{
		ImageLoader loader = new ImageLoader();
		loader.form = this;
		loader.source = queue;
		// Unlike the server handlers, this always dispatches through hi, without checking iu().
		hi(this, new Action(loader.LoadImage));
	}

	private void OnConnectionError(object sender, ChatMessage message)
	{
		// Every error is logged. The modal message box and the follow-up action through hi happen
		// only when iv is true, and the box is shown first.
		hg(hq(message));
		if (iv(message))
		{
			hs(hq(message), hr(message), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			hi(this, new Action(_KQy6Ya0gsTuwOiHbfseFUHIMJdl));
		}
	}

	private void OnConnected(object sender, EventArgs e)
	{
		hi(this, new Action(_tsFoKcOmdpdjeMWCvY5R7scnmbG));
	}

	private void OnReconnecting(object sender, EventArgs e)
	{
		hi(this, new Action(_s0jBF5QaScEDdtlyecIbXBiVZXTA));
	}

	private void OnStatusChanged(object sender, PageLoader._ritkdtarRvft3iM7fj07KUlljmc status)
	{
		ErrorClosure closure = new ErrorClosure();
		closure.source = status;
		closure.form = this;
		// The status value travels in a closure so the dispatched SetupPolling can read it.
		hi(this, new Action(closure.SetupPolling));
	}
}
