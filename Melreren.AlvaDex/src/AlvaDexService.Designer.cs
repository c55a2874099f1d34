namespace Melreren.AlvaDex
{
    partial class AlvaDexService
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.CanHandleSessionChangeEvent = true;
            this.ServiceName = "AlvaDex";
        }
    }
}
