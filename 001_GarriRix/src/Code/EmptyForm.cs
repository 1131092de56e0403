namespace GarriRix.Code {
    /// <summary>
    /// The running-check form: while the add-in runs, a window titled "Gaming Plug-IN" exists, and
    /// Root.Launch refuses to start a second time when it finds one.
    /// </summary>
    public class EmptyForm : System.Windows.Forms.Form {
        public EmptyForm() {
            InitializeComponent();
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // EmptyForm
            // 
            this.ClientSize = new System.Drawing.Size(1, 1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "EmptyForm";
            this.ShowInTaskbar = false;
            this.Text = "Gaming Plug-IN";
            this.ResumeLayout(false);
        }
    }
}
