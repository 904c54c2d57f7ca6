// Stand-in for X509Certificate2UI.SelectFromCollection, Windows' certificate picker, which Mono leaves
// unimplemented (NotImplementedException). DalviLix.csproj compiles it only where the OS is not Windows.
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        // a modal dialog listing the certificates; the ones picked with OK, an empty collection on Cancel
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            using (Form dialog = new Form())
            {
                dialog.Text = title;
                dialog.Size = new Drawing.Size(560, 320);
                dialog.StartPosition = FormStartPosition.CenterParent;

                ListView list = new ListView();
                list.View = View.Details;
                list.FullRowSelect = true;
                list.MultiSelect = selectionFlag == X509SelectionFlag.MultiSelection;
                list.Dock = DockStyle.Fill;
                // Only subject and expiry date are listed, where Windows' own picker also shows
                // the issuer and further columns.
                list.Columns.Add("Izdano za", 360);
                list.Columns.Add("Velja do", 150);
                foreach (X509Certificate2 cert in certificates)
                {
                    ListViewItem item = new ListViewItem(new string[] { cert.Subject, cert.NotAfter.ToShortDateString() });
                    item.Tag = cert;
                    list.Items.Add(item);
                }

                Label label = new Label();
                label.Text = message;
                label.Dock = DockStyle.Top;

                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.FlowDirection = FlowDirection.RightToLeft;
                buttons.Dock = DockStyle.Bottom;
                buttons.Height = 36;
                Button cancel = new Button();
                cancel.Text = "Prekliči";
                cancel.DialogResult = DialogResult.Cancel;
                Button ok = new Button();
                ok.Text = "V redu";
                ok.DialogResult = DialogResult.OK;
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);

                dialog.Controls.Add(list);
                dialog.Controls.Add(label);
                dialog.Controls.Add(buttons);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    foreach (ListViewItem item in list.SelectedItems)
                    {
                        selected.Add((X509Certificate2)item.Tag);
                    }
                }
            }
            return selected;
        }
    }
}
