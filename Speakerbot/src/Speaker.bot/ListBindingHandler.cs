/*
 * Keeps an owner, sender and error arguments so Bind can pass them to the owner's OnLoadFailed
 * handler.
 */
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed class ListBindingHandler
    {
        public MainForm Owner;
        public object Target;
        public ErrorEventArgs Binder;

        internal void Bind()
        {
            Owner.OnLoadFailed(Target, Binder);
        }
    }
}
