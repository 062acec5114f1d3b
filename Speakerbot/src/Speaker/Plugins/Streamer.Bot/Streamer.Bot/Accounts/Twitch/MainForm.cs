using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form {
	public void SetupForm() {
		_SrmolAs2a2S3Y0GEnW9zvavDOR.Ready += OnClientReady;
		_SrmolAs2a2S3Y0GEnW9zvavDOR.StatusChanged += OnSessionFailed;
		licenseImage.Image = LocalizedResources.BitmapResource3;
		licenseImage.Refresh();
		licenseTextLabel.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 12, FontStyle.Bold);
		licenseDeclineButton.Click += OnStartClickedAsync;
		connectButton.Click += OnConnectClicked;
	}

	public void DetachClientEvents() {
		_SrmolAs2a2S3Y0GEnW9zvavDOR.Ready -= OnClientReady;
		_SrmolAs2a2S3Y0GEnW9zvavDOR.StatusChanged -= OnSessionFailed;
	}

	private void OnClientReady(object b, ActionEventArgs x) {
		ImageUpdater y = new ImageUpdater();
		y.Owner = this;
		y.Source = x;
		BeginInvoke(new Action(y.LoadImage));
	}

	private void OnSessionFailed(object b, StatusEventArgs x) {
		LogError(GetTextPrimary(x));
		MessageBox.Show(GetTextPrimary(x), GetTextSecondary(x),
			MessageBoxButtons.OK, MessageBoxIcon.Hand);
		BeginInvoke(new Action(EnableTestButton));
	}

	private void OnConnectClicked(object b, EventArgs x) {
		if (_SrmolAs2a2S3Y0GEnW9zvavDOR.IsReady) return;
		_SrmolAs2a2S3Y0GEnW9zvavDOR.Disconnect();
	}

	public void AttachAuthEvents() {
		AlternateTextSource credentials;
		authService.Opened += OnSignInRequested;
		authService.Disconnected += OnConnectionChanged;
		authService.Reconnecting += OnDisconnected;
		authService.Closed += OnAuthStateReset;
		authService.LogMessageReceived += HandleMessageReceived;
		autoConnectCheckBox.Checked = settings.streamlabs.AutoConnect;
		autoReconnectCheckBox.Checked = settings.streamlabs.AutoReconnect;
		if (credentialProvider._wLocYtaulaJ68MEIo64HY0Jb10r(GuidRegistry.ThirdKey, out credentials) && !string.IsNullOrEmpty(GetAlternateText(credentials))) {
			passwordTextBox.Text = GetAlternateText(credentials);
		}

		passwordTextBox.TextChanged += OnPasswordTextChangedAsync;
		loginButton.Click += OnLoginClickedAsync;
		autoConnectCheckBox.CheckedChanged += OnAutoConnectChanged;
		autoReconnectCheckBox.CheckedChanged += OnAutoReconnectChanged;
		contentButton.Click += OnTogglePasswordClicked;
	}

	public void DetachAuthEvents() {
		authService.Opened -= OnSignInRequested;
		authService.Disconnected -= OnConnectionChanged;
		authService.Reconnecting -= OnDisconnected;
		authService.Closed -= OnAuthStateReset;
		authService.LogMessageReceived -= HandleMessageReceived;
	}

	[
		MethodImpl(MethodImplOptions.NoInlining)
	]
	private void OnTogglePasswordClicked(object b, EventArgs x) {
		passwordTextBox.PasswordChar = passwordTextBox.PasswordChar == 0 ? '●' : '\0';
		contentButton.Text =
			String.Equals(contentButton.Text, Module.r<string>(1885191991),
				StringComparison.OrdinalIgnoreCase) ?
				Module.p<string>(1345426996) :
				Module.s<string>(1879497734);
	}

	[
		MethodImpl(MethodImplOptions.NoInlining)
	]
	private void OnSignInRequested(object b, EventArgs x) {
		if (InvokeRequired) {
			BeginInvoke(new Action(() => OnSignInRequested(b, x)));
			return;
		}

		AddEntry(Module.s<string>(-678783313), Module.r<string>(654344763), null);
		loginButton.Text = Module.t<string>(1652176567);
		loginButton.Enabled = true;
	}

	[
		MethodImpl(MethodImplOptions.NoInlining)
	]
	private void OnConnectionChanged(object b, EventArgs x) {
		if (InvokeRequired) {
			BeginInvoke(new Action(() => OnConnectionChanged(b, x)));
			return;
		}

		AddEntry(Module.t<string>(1641437309), Module.p<string>(1605624037), null);
		loginButton.Text = Module.p<string>(1749635852);
		loginButton.Enabled = false;
	}

	[
		MethodImpl(MethodImplOptions.NoInlining)
	]
	private void OnDisconnected(object b, EventArgs x) {
		if (InvokeRequired) {
			BeginInvoke(new Action(() => OnDisconnected(b, x)));
			return;
		}

		LogInformation(Module.q<string>(-1791169805));
		loginButton.Text = Module.s<string>(2007895901);
		loginButton.Enabled = true;
		passwordTextBox.ReadOnly = false;
	}

	[
		MethodImpl(MethodImplOptions.NoInlining)
	]
	private void OnAuthStateReset(object b, EventArgs x) {
		if (InvokeRequired) {
			BeginInvoke(new Action(() => OnAuthStateReset(b, x)));
			return;
		}

		AddEntry(Module.p<string>(-286498865), Module.q<string>(218147747), null);
		loginButton.Text = Module.s<string>(2007895901);
		loginButton.Enabled = true;
		passwordTextBox.ReadOnly = false;
	}

	private void OnAutoConnectChanged(object b, EventArgs x) {
		settings.streamlabs.AutoConnect = ((CheckBox)b).Checked;
	}

	private void OnAutoReconnectChanged(object b, EventArgs x) {
		settings.streamlabs.AutoReconnect = ((CheckBox)b).Checked;
		if (!settings.streamlabs.AutoReconnect) {
			authService._IMgnDa6A2cPAxIsiFW6UteaLFrXA();
		}
	}
}
