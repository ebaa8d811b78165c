namespace PELTELOR.ElreVia.SoftMotion
{
    partial class VersionSelectionControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VersionSelectionControl));
            this.m_gbVersion = new System.Windows.Forms.GroupBox();
            this.m_lbCurrentText = new System.Windows.Forms.Label();
            this.m_cbVersions = new System.Windows.Forms.ComboBox();
            this.m_lbRecommendedVersion = new System.Windows.Forms.Label();
            this.m_lbActionText = new System.Windows.Forms.Label();
            this.m_lbCurrentVersion = new System.Windows.Forms.Label();
            this.m_lbRecommendedText = new System.Windows.Forms.Label();
            this.m_lbNote = new System.Windows.Forms.Label();
            this.m_gbVersion.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_gbVersion
            // 
            resources.ApplyResources(this.m_gbVersion, "m_gbVersion");
            this.m_gbVersion.Controls.Add(this.m_lbCurrentText);
            this.m_gbVersion.Controls.Add(this.m_cbVersions);
            this.m_gbVersion.Controls.Add(this.m_lbRecommendedVersion);
            this.m_gbVersion.Controls.Add(this.m_lbActionText);
            this.m_gbVersion.Controls.Add(this.m_lbCurrentVersion);
            this.m_gbVersion.Controls.Add(this.m_lbRecommendedText);
            this.m_gbVersion.Name = "m_gbVersion";
            this.m_gbVersion.TabStop = false;
            // 
            // m_lbCurrentText
            // 
            resources.ApplyResources(this.m_lbCurrentText, "m_lbCurrentText");
            this.m_lbCurrentText.Name = "m_lbCurrentText";
            // 
            // m_cbVersions
            // 
            this.m_cbVersions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cbVersions.FormattingEnabled = true;
            resources.ApplyResources(this.m_cbVersions, "m_cbVersions");
            this.m_cbVersions.Name = "m_cbVersions";
            // 
            // m_lbRecommendedVersion
            // 
            resources.ApplyResources(this.m_lbRecommendedVersion, "m_lbRecommendedVersion");
            this.m_lbRecommendedVersion.Name = "m_lbRecommendedVersion";
            // 
            // m_lbActionText
            // 
            resources.ApplyResources(this.m_lbActionText, "m_lbActionText");
            this.m_lbActionText.Name = "m_lbActionText";
            // 
            // m_lbCurrentVersion
            // 
            resources.ApplyResources(this.m_lbCurrentVersion, "m_lbCurrentVersion");
            this.m_lbCurrentVersion.Name = "m_lbCurrentVersion";
            // 
            // m_lbRecommendedText
            // 
            resources.ApplyResources(this.m_lbRecommendedText, "m_lbRecommendedText");
            this.m_lbRecommendedText.Name = "m_lbRecommendedText";
            // 
            // m_lbNote
            // 
            resources.ApplyResources(this.m_lbNote, "m_lbNote");
            this.m_lbNote.BackColor = System.Drawing.SystemColors.Info;
            this.m_lbNote.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_lbNote.ForeColor = System.Drawing.Color.Blue;
            this.m_lbNote.Name = "m_lbNote";
            // 
            // VersionSelectionControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_gbVersion);
            this.Controls.Add(this.m_lbNote);
            this.MinimumSize = new System.Drawing.Size(580, 486);
            this.Name = "VersionSelectionControl";
            this.m_gbVersion.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox m_gbVersion;
        private System.Windows.Forms.Label m_lbCurrentText;
        private System.Windows.Forms.ComboBox m_cbVersions;
        private System.Windows.Forms.Label m_lbRecommendedVersion;
        private System.Windows.Forms.Label m_lbActionText;
        private System.Windows.Forms.Label m_lbCurrentVersion;
        private System.Windows.Forms.Label m_lbRecommendedText;
        private System.Windows.Forms.Label m_lbNote;
    }
}
