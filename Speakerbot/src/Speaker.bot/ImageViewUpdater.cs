/*
 * Fills the owner's view from the pending viewer: it logs, loads the thumbnail into the logo
 * picture box, sets the title and detail labels, then enables the exit button and disables another
 * control.
 */
using System.Drawing;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed partial class ImageViewUpdater
    {
        internal void Refresh()
        {
            _y2sDIdvR1W2ZB16Qr6i8aaiakde.LogMessage("", "", null);
            Bitmap image = _y2sDIdvR1W2ZB16Qr6i8aaiakde.LoadThumbnail(Pending._9lZPdA7fegvBhCSLS0wsKcgzeUb());

            _y2sDIdvR1W2ZB16Qr6i8aaiakde.logoPictureBox.SizeMode = PictureBoxSizeMode.Normal;
            _y2sDIdvR1W2ZB16Qr6i8aaiakde.logoPictureBox.Image = image;

            Viewer2 viewerInfo = Pending;
            _y2sDIdvR1W2ZB16Qr6i8aaiakde.titleLabel2.Text = viewerInfo._aWuE6ESRE3wsg6wHZVUWEOKoObh();

            // Detail text starts at a default, and the second check runs after the first, so when
            // both are true its text wins.
            string detailText = "";
            if (Pending._f4JvBSWdmDMIsoZi8ojeY9FtRPo())
            {
                detailText = "";
            }

            if (Pending._oyT35omM0uNEdvSbOJM30Jvge6f())
            {
                detailText = "";
            }

            _y2sDIdvR1W2ZB16Qr6i8aaiakde.detailLabel.Text = detailText;
            _y2sDIdvR1W2ZB16Qr6i8aaiakde.exitButton.Text = "";
            _y2sDIdvR1W2ZB16Qr6i8aaiakde.exitButton.Enabled = true;
            _y2sDIdvR1W2ZB16Qr6i8aaiakde._cPFeO2rd0UFLr6HMgyRdGH7Usti.Enabled = false;
        }
    }
}
