using System;
using System.Windows.Forms;

public partial class MainForm2 : Form
{
	private async void ConnectionButtonClick(object sender, EventArgs e)
	{
		helpButton.Enabled = false;
		if (connectionClient._ZlQNQcL9pb8lYG2viTVyINEw9Fi)
		{
			DetachCountdownHandler();
			DetachRetryHandler();
			DetachPollHandler();
			await connectionClient._nneU2BJEvg3PPiTBxfAtlKliVTm(true);
			playButton.Enabled = false;
			disconnectButton2.Enabled = false;
			connectButton.Enabled = false;
			helpButton.Text = Module.p<string>(-287195048);
			helpButton.Enabled = true;
			settingsButton.Enabled = true;
			iconBox.Image = ImageResources._5Q8CvgiCpAfSDGZoMPcF2DfLI9eb;
			iconBox.Refresh();
			titleLabel.Text = Module.r<string>(-1622183965);
			detailLabel.Text = string.Empty;
		}
		else
		{
			await connectionClient._xyeaqQqWZUkmMpxEuOL8DBBn5S2(false);
		}
	}

	private async void SecondConnectionButtonClick(object sender, EventArgs e)
	{
		cancelButton.Enabled = false;
		if (_9LjdPcke2QVsYK6TeuYL2d24sSF._JEppVFBfwTcO5ZdN83D1SPGDBig)
		{
			await _9LjdPcke2QVsYK6TeuYL2d24sSF._tljzQuoILFyJmDzSax5yj8FOdOA(true);
			cancelButton.Text = Module.t<string>(1505364766);
			cancelButton.Enabled = true;
			_SYa5X3mc60VIZ2k4iGKqnQGgclD.Enabled = true;
			_ahuU4vXV2CGggMNoZMxXUByb19h.Image = ImageResources._5Q8CvgiCpAfSDGZoMPcF2DfLI9eb;
			_ahuU4vXV2CGggMNoZMxXUByb19h.Refresh();
			_i2WeCOfhnpF8gy1dt64QFM1AP8n.Text = Module.q<string>(1700281656);
		}
		else
		{
			await _9LjdPcke2QVsYK6TeuYL2d24sSF._aATB3argaqPxnMjZcpEKRIZCBqp(false);
		}
	}

	private async void NameTextChanged(object sender, EventArgs e)
	{
		SearchContext context = new SearchContext();
		context.NameBox = sender as TextBox;
		if (context.NameBox == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(context.NameBox.Text))
		{
			if (await context.StartWatching())
			{
				return;
			}
			if (context.NameBox.Text == _rw0jFOKemFkdieTRx8kYTw1zlKl)
			{
				return;
			}
			_rw0jFOKemFkdieTRx8kYTw1zlKl = context.NameBox.Text;
		}
		else
		{
			_rw0jFOKemFkdieTRx8kYTw1zlKl = null;
		}
		_nMsDJgZpOD4FhCPY43C8tNrBAxi._H3mnYXtmYzzqIR5mlCLCgZUe3Dv(WellKnownIds.ServiceId, _rw0jFOKemFkdieTRx8kYTw1zlKl);
	}
}
