namespace Jalvador.HMI.Casing
{
    partial class CaseForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CaseForm));
            this.panelDisplay = new System.Windows.Forms.Panel();
            this.panelMenu = new System.Windows.Forms.Panel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.buttonClose = new Jalvador.HMI.Casing.BmpAreaButton();
            this.ledIndicator3 = new Jalvador.HMI.Casing.BmpAreaIndicator();
            this.ledIndicator2 = new Jalvador.HMI.Casing.BmpAreaIndicator();
            this.ledIndicator1 = new Jalvador.HMI.Casing.BmpAreaIndicator();
            this.btnJ1Plus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJ2Plus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJ3Plus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJ4Plus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJ5Plus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJ6Plus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJ6Minus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJ5Minus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJ4Minus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJ3Minus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJ2Minus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJ1Minus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnStop = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnStart = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnVPlus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnVMunus = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnStep = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnFB = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnJog = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnRob = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnMot = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnLeftWarning = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnLeftXYZ = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnLeftSettings = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnLeftFunction = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnLeftProgram = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnLeftProject = new Jalvador.HMI.Casing.BmpAreaButton();
            this.btnLeftUsers = new Jalvador.HMI.Casing.BmpAreaButton();
            this.chkDemand = new Jalvador.HMI.Casing.BmpAreaToggleButton();
            this.chkEmergency = new Jalvador.HMI.Casing.BmpAreaToggleButton();
            this.keyControl = new Jalvador.HMI.Casing.BmpAreaKeyControl();
            this.labelWarningIOMaps = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            //
            // panelDisplay
            //
            this.panelDisplay.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panelDisplay.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelDisplay.Location = new System.Drawing.Point(154, 166);
            this.panelDisplay.Name = "panelDisplay";
            this.panelDisplay.Size = new System.Drawing.Size(804, 484);
            this.panelDisplay.TabIndex = 2;
            //
            // panelMenu
            //
            this.panelMenu.AutoSize = true;
            this.panelMenu.BackColor = System.Drawing.Color.Transparent;
            this.panelMenu.Location = new System.Drawing.Point(279, 110);
            this.panelMenu.Name = "panelMenu";
            this.panelMenu.Size = new System.Drawing.Size(266, 24);
            this.panelMenu.TabIndex = 19;
            //
            // buttonClose
            //
            this.buttonClose.CornerRadius = 30;
            this.buttonClose.Location = new System.Drawing.Point(925, 68);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(78, 78);
            this.buttonClose.TabIndex = 21;
            this.buttonClose.Text = "bmpAreaButton1";
            this.toolTip1.SetToolTip(this.buttonClose, "Close");
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            //
            // ledIndicator3
            //
            this.ledIndicator3.Location = new System.Drawing.Point(422, 135);
            this.ledIndicator3.Name = "ledIndicator3";
            this.ledIndicator3.Size = new System.Drawing.Size(23, 23);
            this.ledIndicator3.State = 0;
            this.ledIndicator3.TabIndex = 20;
            this.ledIndicator3.Text = "ledMotion";
            //
            // ledIndicator2
            //
            this.ledIndicator2.Location = new System.Drawing.Point(348, 135);
            this.ledIndicator2.Name = "ledIndicator2";
            this.ledIndicator2.Size = new System.Drawing.Size(23, 23);
            this.ledIndicator2.State = 0;
            this.ledIndicator2.TabIndex = 20;
            this.ledIndicator2.Text = "ledError";
            //
            // ledIndicator1
            //
            this.ledIndicator1.Location = new System.Drawing.Point(274, 135);
            this.ledIndicator1.Name = "ledIndicator1";
            this.ledIndicator1.Size = new System.Drawing.Size(23, 23);
            this.ledIndicator1.State = 0;
            this.ledIndicator1.TabIndex = 20;
            this.ledIndicator1.Text = "ledRun";
            //
            // btnJ1Plus
            //
            this.btnJ1Plus.CornerRadius = 0;
            this.btnJ1Plus.Location = new System.Drawing.Point(1030, 255);
            this.btnJ1Plus.Name = "btnJ1Plus";
            this.btnJ1Plus.Size = new System.Drawing.Size(67, 67);
            this.btnJ1Plus.TabIndex = 18;
            this.btnJ1Plus.Text = "bmpAreaButton1";
            this.btnJ1Plus.UseVisualStyleBackColor = true;
            this.btnJ1Plus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ1Plus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ2Plus
            //
            this.btnJ2Plus.CornerRadius = 0;
            this.btnJ2Plus.Location = new System.Drawing.Point(1030, 321);
            this.btnJ2Plus.Name = "btnJ2Plus";
            this.btnJ2Plus.Size = new System.Drawing.Size(67, 67);
            this.btnJ2Plus.TabIndex = 18;
            this.btnJ2Plus.Text = "bmpAreaButton1";
            this.btnJ2Plus.UseVisualStyleBackColor = true;
            this.btnJ2Plus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ2Plus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ3Plus
            //
            this.btnJ3Plus.CornerRadius = 0;
            this.btnJ3Plus.Location = new System.Drawing.Point(1030, 387);
            this.btnJ3Plus.Name = "btnJ3Plus";
            this.btnJ3Plus.Size = new System.Drawing.Size(67, 67);
            this.btnJ3Plus.TabIndex = 18;
            this.btnJ3Plus.Text = "bmpAreaButton1";
            this.btnJ3Plus.UseVisualStyleBackColor = true;
            this.btnJ3Plus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ3Plus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ4Plus
            //
            this.btnJ4Plus.CornerRadius = 0;
            this.btnJ4Plus.Location = new System.Drawing.Point(1030, 453);
            this.btnJ4Plus.Name = "btnJ4Plus";
            this.btnJ4Plus.Size = new System.Drawing.Size(67, 67);
            this.btnJ4Plus.TabIndex = 18;
            this.btnJ4Plus.Text = "bmpAreaButton1";
            this.btnJ4Plus.UseVisualStyleBackColor = true;
            this.btnJ4Plus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ4Plus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ5Plus
            //
            this.btnJ5Plus.CornerRadius = 0;
            this.btnJ5Plus.Location = new System.Drawing.Point(1030, 519);
            this.btnJ5Plus.Name = "btnJ5Plus";
            this.btnJ5Plus.Size = new System.Drawing.Size(67, 67);
            this.btnJ5Plus.TabIndex = 18;
            this.btnJ5Plus.Text = "bmpAreaButton1";
            this.btnJ5Plus.UseVisualStyleBackColor = true;
            this.btnJ5Plus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ5Plus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ6Plus
            //
            this.btnJ6Plus.CornerRadius = 0;
            this.btnJ6Plus.Location = new System.Drawing.Point(1030, 586);
            this.btnJ6Plus.Name = "btnJ6Plus";
            this.btnJ6Plus.Size = new System.Drawing.Size(67, 67);
            this.btnJ6Plus.TabIndex = 18;
            this.btnJ6Plus.Text = "bmpAreaButton1";
            this.btnJ6Plus.UseVisualStyleBackColor = true;
            this.btnJ6Plus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ6Plus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ6Minus
            //
            this.btnJ6Minus.CornerRadius = 0;
            this.btnJ6Minus.Location = new System.Drawing.Point(961, 586);
            this.btnJ6Minus.Name = "btnJ6Minus";
            this.btnJ6Minus.Size = new System.Drawing.Size(67, 67);
            this.btnJ6Minus.TabIndex = 18;
            this.btnJ6Minus.Text = "bmpAreaButton1";
            this.btnJ6Minus.UseVisualStyleBackColor = true;
            this.btnJ6Minus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ6Minus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ5Minus
            //
            this.btnJ5Minus.CornerRadius = 0;
            this.btnJ5Minus.Location = new System.Drawing.Point(961, 519);
            this.btnJ5Minus.Name = "btnJ5Minus";
            this.btnJ5Minus.Size = new System.Drawing.Size(67, 67);
            this.btnJ5Minus.TabIndex = 18;
            this.btnJ5Minus.Text = "bmpAreaButton1";
            this.btnJ5Minus.UseVisualStyleBackColor = true;
            this.btnJ5Minus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ5Minus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ4Minus
            //
            this.btnJ4Minus.CornerRadius = 0;
            this.btnJ4Minus.Location = new System.Drawing.Point(961, 453);
            this.btnJ4Minus.Name = "btnJ4Minus";
            this.btnJ4Minus.Size = new System.Drawing.Size(67, 67);
            this.btnJ4Minus.TabIndex = 18;
            this.btnJ4Minus.Text = "bmpAreaButton1";
            this.btnJ4Minus.UseVisualStyleBackColor = true;
            this.btnJ4Minus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ4Minus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ3Minus
            //
            this.btnJ3Minus.CornerRadius = 0;
            this.btnJ3Minus.Location = new System.Drawing.Point(961, 387);
            this.btnJ3Minus.Name = "btnJ3Minus";
            this.btnJ3Minus.Size = new System.Drawing.Size(67, 67);
            this.btnJ3Minus.TabIndex = 18;
            this.btnJ3Minus.Text = "bmpAreaButton1";
            this.btnJ3Minus.UseVisualStyleBackColor = true;
            this.btnJ3Minus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ3Minus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ2Minus
            //
            this.btnJ2Minus.CornerRadius = 0;
            this.btnJ2Minus.Location = new System.Drawing.Point(961, 321);
            this.btnJ2Minus.Name = "btnJ2Minus";
            this.btnJ2Minus.Size = new System.Drawing.Size(67, 67);
            this.btnJ2Minus.TabIndex = 18;
            this.btnJ2Minus.Text = "bmpAreaButton1";
            this.btnJ2Minus.UseVisualStyleBackColor = true;
            this.btnJ2Minus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ2Minus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ1Minus
            //
            this.btnJ1Minus.CornerRadius = 0;
            this.btnJ1Minus.Location = new System.Drawing.Point(961, 255);
            this.btnJ1Minus.Name = "btnJ1Minus";
            this.btnJ1Minus.Size = new System.Drawing.Size(67, 67);
            this.btnJ1Minus.TabIndex = 18;
            this.btnJ1Minus.Text = "bmpAreaButton1";
            this.btnJ1Minus.UseVisualStyleBackColor = true;
            this.btnJ1Minus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ1Minus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnStop
            //
            this.btnStop.CornerRadius = 0;
            this.btnStop.Location = new System.Drawing.Point(1030, 188);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(67, 67);
            this.btnStop.TabIndex = 18;
            this.btnStop.Text = "bmpAreaButton1";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnStop.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnStart
            //
            this.btnStart.CornerRadius = 0;
            this.btnStart.Location = new System.Drawing.Point(961, 188);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(67, 67);
            this.btnStart.TabIndex = 18;
            this.btnStart.Text = "bmpAreaButton1";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnStart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnVPlus
            //
            this.btnVPlus.CornerRadius = 0;
            this.btnVPlus.Location = new System.Drawing.Point(844, 656);
            this.btnVPlus.Name = "btnVPlus";
            this.btnVPlus.Size = new System.Drawing.Size(67, 67);
            this.btnVPlus.TabIndex = 18;
            this.btnVPlus.Text = "bmpAreaButton1";
            this.btnVPlus.UseVisualStyleBackColor = true;
            this.btnVPlus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnVPlus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnVMunus
            //
            this.btnVMunus.CornerRadius = 0;
            this.btnVMunus.Location = new System.Drawing.Point(737, 656);
            this.btnVMunus.Name = "btnVMunus";
            this.btnVMunus.Size = new System.Drawing.Size(67, 67);
            this.btnVMunus.TabIndex = 18;
            this.btnVMunus.Text = "bmpAreaButton1";
            this.btnVMunus.UseVisualStyleBackColor = true;
            this.btnVMunus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnVMunus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnStep
            //
            this.btnStep.CornerRadius = 0;
            this.btnStep.Location = new System.Drawing.Point(629, 656);
            this.btnStep.Name = "btnStep";
            this.btnStep.Size = new System.Drawing.Size(67, 67);
            this.btnStep.TabIndex = 18;
            this.btnStep.Text = "bmpAreaButton1";
            this.btnStep.UseVisualStyleBackColor = true;
            this.btnStep.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnStep.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnFB
            //
            this.btnFB.CornerRadius = 0;
            this.btnFB.Location = new System.Drawing.Point(520, 656);
            this.btnFB.Name = "btnFB";
            this.btnFB.Size = new System.Drawing.Size(67, 67);
            this.btnFB.TabIndex = 18;
            this.btnFB.Text = "bmpAreaButton1";
            this.btnFB.UseVisualStyleBackColor = true;
            this.btnFB.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnFB.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJog
            //
            this.btnJog.CornerRadius = 0;
            this.btnJog.Location = new System.Drawing.Point(414, 656);
            this.btnJog.Name = "btnJog";
            this.btnJog.Size = new System.Drawing.Size(67, 67);
            this.btnJog.TabIndex = 18;
            this.btnJog.Text = "bmpAreaButton1";
            this.btnJog.UseVisualStyleBackColor = true;
            this.btnJog.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJog.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnRob
            //
            this.btnRob.CornerRadius = 0;
            this.btnRob.Location = new System.Drawing.Point(199, 656);
            this.btnRob.Name = "btnRob";
            this.btnRob.Size = new System.Drawing.Size(67, 67);
            this.btnRob.TabIndex = 18;
            this.btnRob.Text = "bmpAreaButton1";
            this.btnRob.UseVisualStyleBackColor = true;
            this.btnRob.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnRob.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnMot
            //
            this.btnMot.CornerRadius = 0;
            this.btnMot.Location = new System.Drawing.Point(306, 656);
            this.btnMot.Name = "btnMot";
            this.btnMot.Size = new System.Drawing.Size(67, 67);
            this.btnMot.TabIndex = 18;
            this.btnMot.Text = "bmpAreaButton1";
            this.btnMot.UseVisualStyleBackColor = true;
            this.btnMot.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnMot.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnLeftWarning
            //
            this.btnLeftWarning.CornerRadius = 0;
            this.btnLeftWarning.Location = new System.Drawing.Point(79, 582);
            this.btnLeftWarning.Name = "btnLeftWarning";
            this.btnLeftWarning.Size = new System.Drawing.Size(67, 67);
            this.btnLeftWarning.TabIndex = 18;
            this.btnLeftWarning.Text = "bmpAreaButton1";
            this.btnLeftWarning.UseVisualStyleBackColor = true;
            this.btnLeftWarning.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnLeftWarning.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnLeftXYZ
            //
            this.btnLeftXYZ.CornerRadius = 0;
            this.btnLeftXYZ.Location = new System.Drawing.Point(79, 515);
            this.btnLeftXYZ.Name = "btnLeftXYZ";
            this.btnLeftXYZ.Size = new System.Drawing.Size(67, 67);
            this.btnLeftXYZ.TabIndex = 18;
            this.btnLeftXYZ.Text = "bmpAreaButton1";
            this.btnLeftXYZ.UseVisualStyleBackColor = true;
            this.btnLeftXYZ.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnLeftXYZ.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnLeftSettings
            //
            this.btnLeftSettings.CornerRadius = 0;
            this.btnLeftSettings.Location = new System.Drawing.Point(79, 448);
            this.btnLeftSettings.Name = "btnLeftSettings";
            this.btnLeftSettings.Size = new System.Drawing.Size(67, 67);
            this.btnLeftSettings.TabIndex = 18;
            this.btnLeftSettings.Text = "bmpAreaButton1";
            this.btnLeftSettings.UseVisualStyleBackColor = true;
            this.btnLeftSettings.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnLeftSettings.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnLeftFunction
            //
            this.btnLeftFunction.CornerRadius = 0;
            this.btnLeftFunction.Location = new System.Drawing.Point(79, 382);
            this.btnLeftFunction.Name = "btnLeftFunction";
            this.btnLeftFunction.Size = new System.Drawing.Size(67, 67);
            this.btnLeftFunction.TabIndex = 18;
            this.btnLeftFunction.Text = "bmpAreaButton1";
            this.btnLeftFunction.UseVisualStyleBackColor = true;
            this.btnLeftFunction.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnLeftFunction.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnLeftProgram
            //
            this.btnLeftProgram.CornerRadius = 0;
            this.btnLeftProgram.Location = new System.Drawing.Point(79, 315);
            this.btnLeftProgram.Name = "btnLeftProgram";
            this.btnLeftProgram.Size = new System.Drawing.Size(67, 67);
            this.btnLeftProgram.TabIndex = 18;
            this.btnLeftProgram.Text = "bmpAreaButton1";
            this.btnLeftProgram.UseVisualStyleBackColor = true;
            this.btnLeftProgram.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnLeftProgram.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnLeftProject
            //
            this.btnLeftProject.CornerRadius = 0;
            this.btnLeftProject.Location = new System.Drawing.Point(79, 250);
            this.btnLeftProject.Name = "btnLeftProject";
            this.btnLeftProject.Size = new System.Drawing.Size(67, 67);
            this.btnLeftProject.TabIndex = 18;
            this.btnLeftProject.Text = "bmpAreaButton1";
            this.btnLeftProject.UseVisualStyleBackColor = true;
            this.btnLeftProject.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnLeftProject.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnLeftUsers
            //
            this.btnLeftUsers.CornerRadius = 0;
            this.btnLeftUsers.Location = new System.Drawing.Point(79, 182);
            this.btnLeftUsers.Name = "btnLeftUsers";
            this.btnLeftUsers.Size = new System.Drawing.Size(67, 67);
            this.btnLeftUsers.TabIndex = 17;
            this.btnLeftUsers.Text = "bmpAreaButton1";
            this.btnLeftUsers.UseVisualStyleBackColor = true;
            this.btnLeftUsers.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnLeftUsers.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // chkDemand
            //
            this.chkDemand.Checked = false;
            this.chkDemand.CornerRadius = 0;
            this.chkDemand.Location = new System.Drawing.Point(7, 175);
            this.chkDemand.Name = "chkDemand";
            this.chkDemand.Size = new System.Drawing.Size(69, 478);
            this.chkDemand.TabIndex = 22;
            this.chkDemand.Text = "chkDemand";
            this.chkDemand.UseVisualStyleBackColor = true;
            this.chkDemand.CheckedChanged += new System.EventHandler(this.chkDemand_CheckedChanged);
            //
            // chkEmergency
            //
            this.chkEmergency.Checked = false;
            this.chkEmergency.CornerRadius = 51;
            this.chkEmergency.Location = new System.Drawing.Point(788, 52);
            this.chkEmergency.Name = "chkEmergency";
            this.chkEmergency.Size = new System.Drawing.Size(109, 109);
            this.chkEmergency.TabIndex = 23;
            this.chkEmergency.Text = "chkEmergency";
            this.chkEmergency.UseVisualStyleBackColor = true;
            this.chkEmergency.CheckedChanged += new System.EventHandler(this.chkEmergency_CheckedChanged);
            //
            // keyControl
            //
            this.keyControl.Location = new System.Drawing.Point(110, 60);
            this.keyControl.Name = "keyControl";
            this.keyControl.Size = new System.Drawing.Size(91, 101);
            this.keyControl.State = 0;
            this.keyControl.TabIndex = 24;
            this.keyControl.Text = "keyControl";
            this.keyControl.StateChanged += new System.EventHandler(this.keyControl_StateChanged);
            //
            // labelWarningIOMaps
            //
            this.labelWarningIOMaps.ActiveLinkColor = System.Drawing.Color.Yellow;
            this.labelWarningIOMaps.BackColor = System.Drawing.Color.Transparent;
            this.labelWarningIOMaps.ForeColor = System.Drawing.Color.White;
            this.labelWarningIOMaps.Image = global::Jalvador.HMI.Casing.Properties.Resources.Warning_16;
            this.labelWarningIOMaps.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelWarningIOMaps.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.labelWarningIOMaps.LinkColor = System.Drawing.Color.White;
            this.labelWarningIOMaps.Location = new System.Drawing.Point(564, 134);
            this.labelWarningIOMaps.Name = "labelWarningIOMaps";
            this.labelWarningIOMaps.Size = new System.Drawing.Size(125, 24);
            this.labelWarningIOMaps.TabIndex = 25;
            this.labelWarningIOMaps.TabStop = true;
            this.labelWarningIOMaps.Text = "Enable I/O mappings";
            this.labelWarningIOMaps.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labelWarningIOMaps.UseMnemonic = false;
            this.labelWarningIOMaps.Visible = false;
            this.labelWarningIOMaps.Click += new System.EventHandler(this.labelWarningIOMaps_Click);
            //
            // CaseForm
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = global::Jalvador.HMI.Casing.Properties.Resources.Pendant_OFF;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(1104, 743);
            this.Controls.Add(this.labelWarningIOMaps);
            this.Controls.Add(this.keyControl);
            this.Controls.Add(this.chkEmergency);
            this.Controls.Add(this.chkDemand);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.ledIndicator3);
            this.Controls.Add(this.ledIndicator2);
            this.Controls.Add(this.ledIndicator1);
            this.Controls.Add(this.panelMenu);
            this.Controls.Add(this.btnJ1Plus);
            this.Controls.Add(this.btnJ2Plus);
            this.Controls.Add(this.btnJ3Plus);
            this.Controls.Add(this.btnJ4Plus);
            this.Controls.Add(this.btnJ5Plus);
            this.Controls.Add(this.btnJ6Plus);
            this.Controls.Add(this.btnJ6Minus);
            this.Controls.Add(this.btnJ5Minus);
            this.Controls.Add(this.btnJ4Minus);
            this.Controls.Add(this.btnJ3Minus);
            this.Controls.Add(this.btnJ2Minus);
            this.Controls.Add(this.btnJ1Minus);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnVPlus);
            this.Controls.Add(this.btnVMunus);
            this.Controls.Add(this.btnStep);
            this.Controls.Add(this.btnFB);
            this.Controls.Add(this.btnJog);
            this.Controls.Add(this.btnRob);
            this.Controls.Add(this.btnMot);
            this.Controls.Add(this.btnLeftWarning);
            this.Controls.Add(this.btnLeftXYZ);
            this.Controls.Add(this.btnLeftSettings);
            this.Controls.Add(this.btnLeftFunction);
            this.Controls.Add(this.btnLeftProgram);
            this.Controls.Add(this.btnLeftProject);
            this.Controls.Add(this.btnLeftUsers);
            this.Controls.Add(this.panelDisplay);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CaseForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Jalvador pendant";
            this.TransparencyKey = System.Drawing.Color.Fuchsia;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        private System.Windows.Forms.Panel panelDisplay;
        private BmpAreaButton btnLeftUsers;
        private BmpAreaButton btnLeftProject;
        private BmpAreaButton btnLeftProgram;
        private BmpAreaButton btnLeftFunction;
        private BmpAreaButton btnLeftSettings;
        private BmpAreaButton btnLeftXYZ;
        private BmpAreaButton btnLeftWarning;
        private BmpAreaButton btnMot;
        private BmpAreaButton btnRob;
        private BmpAreaButton btnJog;
        private BmpAreaButton btnFB;
        private BmpAreaButton btnStep;
        private BmpAreaButton btnVMunus;
        private BmpAreaButton btnVPlus;
        private BmpAreaButton btnStart;
        private BmpAreaButton btnJ1Minus;
        private BmpAreaButton btnJ1Plus;
        private BmpAreaButton btnJ2Minus;
        private BmpAreaButton btnJ2Plus;
        private BmpAreaButton btnJ3Minus;
        private BmpAreaButton btnJ3Plus;
        private BmpAreaButton btnJ4Minus;
        private BmpAreaButton btnJ4Plus;
        private BmpAreaButton btnJ5Minus;
        private BmpAreaButton btnJ5Plus;
        private BmpAreaButton btnJ6Minus;
        private BmpAreaButton btnJ6Plus;
        private System.Windows.Forms.Panel panelMenu;
        private BmpAreaIndicator ledIndicator1;
        private BmpAreaIndicator ledIndicator2;
        private BmpAreaIndicator ledIndicator3;
        private BmpAreaButton btnStop;
        private BmpAreaButton buttonClose;
        private System.Windows.Forms.ToolTip toolTip1;
        private BmpAreaToggleButton chkDemand;
        private BmpAreaToggleButton chkEmergency;
        private BmpAreaKeyControl keyControl;
        private System.Windows.Forms.LinkLabel labelWarningIOMaps;
    }
}
