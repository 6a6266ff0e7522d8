using System.ComponentModel;
using System.Windows.Forms;

internal partial class ProjectStatusReportControl
{
    IContainer components;
    Label label2;
    Label label1;
    Label label3;
    Label label4;
    Label label5;
    TextBox txtDescription;
    TextBox txtBcc;
    TextBox txtCc;
    TextBox txtTo;
    Label lblConnectionHelp;
    TextBox txtFrom;

    private void InitializeComponent()
    {
        label2 = new Label();
        label1 = new Label();
        label3 = new Label();
        label4 = new Label();
        label5 = new Label();
        txtDescription = new TextBox();
        txtBcc = new TextBox();
        txtCc = new TextBox();
        txtTo = new TextBox();
        lblConnectionHelp = new Label();
        txtFrom = new TextBox();
        SuspendLayout();
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Font = new System.Drawing.Font("Segoe UI", 11.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        label2.Location = new System.Drawing.Point(13, 10);
        label2.Name = "label2";
        label2.Size = new System.Drawing.Size(211, 20);
        label2.TabIndex = 34;
        label2.Text = "Project Status Report Handler";
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(14, 214);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(74, 13);
        label1.TabIndex = 33;
        label1.Text = "Message Body";
        label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtDescription
        // 
        txtDescription.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
        txtDescription.Location = new System.Drawing.Point(17, 230);
        txtDescription.Name = "txtDescription";
        txtDescription.Size = new System.Drawing.Size(257, 20);
        txtDescription.TabIndex = 32;
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new System.Drawing.Point(14, 171);
        label3.Name = "label3";
        label3.Size = new System.Drawing.Size(54, 13);
        label3.TabIndex = 31;
        label3.Text = "Blind CC";
        label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // label4
        // 
        label4.AutoSize = true;
        label4.Location = new System.Drawing.Point(14, 128);
        label4.Name = "label4";
        label4.Size = new System.Drawing.Size(51, 13);
        label4.TabIndex = 30;
        label4.Text = "Email CC";
        label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // label5
        // 
        label5.AutoSize = true;
        label5.Location = new System.Drawing.Point(14, 85);
        label5.Name = "label5";
        label5.Size = new System.Drawing.Size(51, 13);
        label5.TabIndex = 29;
        label5.Text = "Email To";
        label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtBcc
        // 
        txtBcc.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
        txtBcc.Location = new System.Drawing.Point(17, 187);
        txtBcc.Name = "txtBcc";
        txtBcc.Size = new System.Drawing.Size(257, 20);
        txtBcc.TabIndex = 28;
        // 
        // txtCc
        // 
        txtCc.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
        txtCc.Location = new System.Drawing.Point(17, 144);
        txtCc.Name = "txtCc";
        txtCc.Size = new System.Drawing.Size(257, 20);
        txtCc.TabIndex = 27;
        // 
        // txtTo
        // 
        txtTo.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
        txtTo.Location = new System.Drawing.Point(17, 101);
        txtTo.Name = "txtTo";
        txtTo.Size = new System.Drawing.Size(257, 20);
        txtTo.TabIndex = 26;
        // 
        // lblConnectionHelp
        // 
        lblConnectionHelp.AutoSize = true;
        lblConnectionHelp.Location = new System.Drawing.Point(14, 41);
        lblConnectionHelp.Name = "lblConnectionHelp";
        lblConnectionHelp.Size = new System.Drawing.Size(61, 13);
        lblConnectionHelp.TabIndex = 24;
        lblConnectionHelp.Text = "Email From";
        lblConnectionHelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtFrom
        // 
        txtFrom.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
        txtFrom.Location = new System.Drawing.Point(17, 57);
        txtFrom.Name = "txtFrom";
        txtFrom.Size = new System.Drawing.Size(257, 20);
        txtFrom.TabIndex = 25;
        // 
        // ProjectStatusReportControl
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(label2);
        Controls.Add(label1);
        Controls.Add(txtDescription);
        Controls.Add(label3);
        Controls.Add(label4);
        Controls.Add(label5);
        Controls.Add(txtBcc);
        Controls.Add(txtCc);
        Controls.Add(txtTo);
        Controls.Add(lblConnectionHelp);
        Controls.Add(txtFrom);
        Name = "ProjectStatusReportHandlerControl";
        Size = new System.Drawing.Size(287, 267);
        ResumeLayout(false);
        PerformLayout();
    }
}
