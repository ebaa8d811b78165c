namespace PELTELOR.ElreVia.SoftMotion
{
    partial class SoftMotionSettings
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoftMotionSettings));
            this.m_lbVersion = new System.Windows.Forms.Label();
            this.m_lbVersionNotavailable = new System.Windows.Forms.Label();
            this.m_cbVersions = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // m_lbVersion
            // 
            resources.ApplyResources(this.m_lbVersion, "m_lbVersion");
            this.m_lbVersion.Name = "m_lbVersion";
            // 
            // m_lbVersionNotavailable
            // 
            resources.ApplyResources(this.m_lbVersionNotavailable, "m_lbVersionNotavailable");
            this.m_lbVersionNotavailable.Name = "m_lbVersionNotavailable";
            // 
            // m_cbVersions
            // 
            this.m_cbVersions.FormattingEnabled = true;
            resources.ApplyResources(this.m_cbVersions, "m_cbVersions");
            this.m_cbVersions.Name = "m_cbVersions";
            this.m_cbVersions.SelectedIndexChanged += new System.EventHandler(this.m_cbVersions_SelectedIndexChanged);
            // 
            // SoftMotionSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lbVersionNotavailable);
            this.Controls.Add(this.m_lbVersion);
            this.Controls.Add(this.m_cbVersions);
            this.Name = "SoftMotionSettings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label m_lbVersion;
        private System.Windows.Forms.Label m_lbVersionNotavailable;
        private System.Windows.Forms.ComboBox m_cbVersions;
    }
}
