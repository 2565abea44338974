namespace GDPRTool
{
    partial class Form1
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.grpSQLDetails = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnConnect = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDatabase = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtSQLServer = new System.Windows.Forms.TextBox();
            this.grpPolicy = new System.Windows.Forms.GroupBox();
            this.dgEntities = new System.Windows.Forms.DataGridView();
            this.Entity = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Retention = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Attributes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Change = new System.Windows.Forms.DataGridViewButtonColumn();
            this.btnEnforce = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.grpFunctions = new System.Windows.Forms.GroupBox();
            this.btnAuditLog = new System.Windows.Forms.Button();
            this.btnSAR = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.grpSQLDetails.SuspendLayout();
            this.grpPolicy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgEntities)).BeginInit();
            this.grpFunctions.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpSQLDetails
            // 
            this.grpSQLDetails.Controls.Add(this.label3);
            this.grpSQLDetails.Controls.Add(this.btnConnect);
            this.grpSQLDetails.Controls.Add(this.label2);
            this.grpSQLDetails.Controls.Add(this.txtDatabase);
            this.grpSQLDetails.Controls.Add(this.label1);
            this.grpSQLDetails.Controls.Add(this.txtSQLServer);
            this.grpSQLDetails.Location = new System.Drawing.Point(12, 12);
            this.grpSQLDetails.Name = "grpSQLDetails";
            this.grpSQLDetails.Size = new System.Drawing.Size(629, 76);
            this.grpSQLDetails.TabIndex = 6;
            this.grpSQLDetails.TabStop = false;
            this.grpSQLDetails.Text = "SQL Server Details";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Gray;
            this.label3.Location = new System.Drawing.Point(93, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(81, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "server\\instance";
            // 
            // btnConnect
            // 
            this.btnConnect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnConnect.Location = new System.Drawing.Point(524, 24);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(87, 25);
            this.btnConnect.TabIndex = 10;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(287, 29);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Database";
            // 
            // txtDatabase
            // 
            this.txtDatabase.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDatabase.Location = new System.Drawing.Point(354, 26);
            this.txtDatabase.Name = "txtDatabase";
            this.txtDatabase.Size = new System.Drawing.Size(156, 20);
            this.txtDatabase.TabIndex = 8;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(10, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "SQL Server";
            // 
            // txtSQLServer
            // 
            this.txtSQLServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSQLServer.Location = new System.Drawing.Point(88, 26);
            this.txtSQLServer.Name = "txtSQLServer";
            this.txtSQLServer.Size = new System.Drawing.Size(193, 20);
            this.txtSQLServer.TabIndex = 6;
            // 
            // grpPolicy
            // 
            this.grpPolicy.Controls.Add(this.dgEntities);
            this.grpPolicy.Controls.Add(this.btnEnforce);
            this.grpPolicy.Controls.Add(this.btnSave);
            this.grpPolicy.Enabled = false;
            this.grpPolicy.Location = new System.Drawing.Point(12, 95);
            this.grpPolicy.Name = "grpPolicy";
            this.grpPolicy.Size = new System.Drawing.Size(629, 294);
            this.grpPolicy.TabIndex = 7;
            this.grpPolicy.TabStop = false;
            this.grpPolicy.Text = "Erasure Policy";
            // 
            // dgEntities
            // 
            this.dgEntities.AllowUserToAddRows = false;
            this.dgEntities.AllowUserToDeleteRows = false;
            this.dgEntities.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgEntities.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgEntities.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgEntities.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.dgEntities.ColumnHeadersHeight = 31;
            this.dgEntities.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgEntities.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Entity,
            this.Retention,
            this.Attributes,
            this.Change});
            this.dgEntities.Enabled = false;
            this.dgEntities.Location = new System.Drawing.Point(13, 20);
            this.dgEntities.MultiSelect = false;
            this.dgEntities.Name = "dgEntities";
            this.dgEntities.RowHeadersVisible = false;
            this.dgEntities.RowTemplate.ReadOnly = true;
            this.dgEntities.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgEntities.Size = new System.Drawing.Size(598, 232);
            this.dgEntities.TabIndex = 2;
            this.dgEntities.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgEntities_CellClick);
            // 
            // Entity
            // 
            this.Entity.FillWeight = 138.5318F;
            this.Entity.HeaderText = "Data Subject";
            this.Entity.Name = "Entity";
            // 
            // Retention
            // 
            dataGridViewCellStyle1.Format = "N0";
            dataGridViewCellStyle1.NullValue = "0";
            this.Retention.DefaultCellStyle = dataGridViewCellStyle1;
            this.Retention.FillWeight = 101.5228F;
            this.Retention.HeaderText = "Retention (Days)";
            this.Retention.Name = "Retention";
            // 
            // Attributes
            // 
            this.Attributes.FillWeight = 79.97268F;
            this.Attributes.HeaderText = "Erase Attributes";
            this.Attributes.Name = "Attributes";
            // 
            // Change
            // 
            this.Change.FillWeight = 79.97268F;
            this.Change.HeaderText = "Action";
            this.Change.Name = "Change";
            // 
            // btnEnforce
            // 
            this.btnEnforce.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEnforce.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.btnEnforce.Location = new System.Drawing.Point(506, 261);
            this.btnEnforce.Name = "btnEnforce";
            this.btnEnforce.Size = new System.Drawing.Size(106, 25);
            this.btnEnforce.TabIndex = 1;
            this.btnEnforce.Text = "Enforce Now";
            this.btnEnforce.UseVisualStyleBackColor = true;
            this.btnEnforce.Click += new System.EventHandler(this.btnEnforce_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(399, 261);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(108, 25);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // grpFunctions
            // 
            this.grpFunctions.Controls.Add(this.btnAuditLog);
            this.grpFunctions.Controls.Add(this.btnSAR);
            this.grpFunctions.Enabled = false;
            this.grpFunctions.Location = new System.Drawing.Point(12, 395);
            this.grpFunctions.Name = "grpFunctions";
            this.grpFunctions.Size = new System.Drawing.Size(510, 65);
            this.grpFunctions.TabIndex = 8;
            this.grpFunctions.TabStop = false;
            this.grpFunctions.Text = "Other functions";
            // 
            // btnAuditLog
            // 
            this.btnAuditLog.Location = new System.Drawing.Point(162, 24);
            this.btnAuditLog.Name = "btnAuditLog";
            this.btnAuditLog.Size = new System.Drawing.Size(133, 25);
            this.btnAuditLog.TabIndex = 1;
            this.btnAuditLog.Text = "View Audit Log";
            this.btnAuditLog.UseVisualStyleBackColor = true;
            this.btnAuditLog.Click += new System.EventHandler(this.btnAuditLog_Click);
            // 
            // btnSAR
            // 
            this.btnSAR.Location = new System.Drawing.Point(23, 24);
            this.btnSAR.Name = "btnSAR";
            this.btnSAR.Size = new System.Drawing.Size(133, 25);
            this.btnSAR.TabIndex = 0;
            this.btnSAR.Text = "Subject Request";
            this.btnSAR.UseVisualStyleBackColor = true;
            this.btnSAR.Click += new System.EventHandler(this.btnSAR_Click);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(549, 419);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(75, 25);
            this.btnExit.TabIndex = 9;
            this.btnExit.Text = "Exit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(653, 473);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.grpFunctions);
            this.Controls.Add(this.grpPolicy);
            this.Controls.Add(this.grpSQLDetails);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Live Register GDPR Tool";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.grpSQLDetails.ResumeLayout(false);
            this.grpSQLDetails.PerformLayout();
            this.grpPolicy.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgEntities)).EndInit();
            this.grpFunctions.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.GroupBox grpSQLDetails;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtDatabase;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtSQLServer;
        private System.Windows.Forms.GroupBox grpPolicy;
        private System.Windows.Forms.GroupBox grpFunctions;
        private System.Windows.Forms.Button btnEnforce;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.DataGridView dgEntities;
        private System.Windows.Forms.Button btnSAR;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.DataGridViewTextBoxColumn Entity;
        private System.Windows.Forms.DataGridViewTextBoxColumn Retention;
        private System.Windows.Forms.DataGridViewTextBoxColumn Attributes;
        private System.Windows.Forms.DataGridViewButtonColumn Change;
        private System.Windows.Forms.Button btnAuditLog;
    }
}
