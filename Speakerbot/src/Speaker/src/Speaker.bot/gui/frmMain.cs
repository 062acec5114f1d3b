public partial class OptionsForm : System.Windows.Forms.Form{
  public OptionsForm()
  {
    // Creates the form's controls, so code touching them must run after this.
    InitializeComponent();
  }
}
