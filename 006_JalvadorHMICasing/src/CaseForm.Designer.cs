using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Jalvador.HMI.Casing.Properties;

namespace Jalvador.HMI.Casing
{
    partial class CaseForm
    {
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(CaseForm));
            this.panelDisplay = new Panel();
            this.panelMenu = new Panel();
            this.toolTip1 = new ToolTip(this.components);
            this.buttonClose = new BmpAreaButton();
            this.ledIndicator4 = new BmpAreaIndicator();
            this.ledIndicator3 = new BmpAreaIndicator();
            this.ledIndicator2 = new BmpAreaIndicator();
            this.ledIndicator1 = new BmpAreaIndicator();
            this.btnJ1Plus = new BmpAreaButton();
            this.btnJ2Plus = new BmpAreaButton();
            this.btnJ3Plus = new BmpAreaButton();
            this.btnJ4Plus = new BmpAreaButton();
            this.btnJ5Plus = new BmpAreaButton();
            this.btnJ6Plus = new BmpAreaButton();
            this.btnSecond = new BmpAreaButton();
            this.btnJ6Minus = new BmpAreaButton();
            this.btnJ5Minus = new BmpAreaButton();
            this.btnJ4Minus = new BmpAreaButton();
            this.btnJ3Minus = new BmpAreaButton();
            this.btnJ2Minus = new BmpAreaButton();
            this.btnJ1Minus = new BmpAreaButton();
            this.btnStop = new BmpAreaButton();
            this.btnStart = new BmpAreaButton();
            this.btnVPlus = new BmpAreaButton();
            this.btnVMunus = new BmpAreaButton();
            this.btnStep = new BmpAreaButton();
            this.btnFB = new BmpAreaButton();
            this.btnJog = new BmpAreaButton();
            this.btnRob = new BmpAreaButton();
            this.btnMot = new BmpAreaButton();
            this.btnF2 = new BmpAreaButton();
            this.btnF1 = new BmpAreaButton();
            this.btnL7 = new BmpAreaButton();
            this.btnL6 = new BmpAreaButton();
            this.btnL5 = new BmpAreaButton();
            this.btnL4 = new BmpAreaButton();
            this.btnL3 = new BmpAreaButton();
            this.btnL2 = new BmpAreaButton();
            this.btnL1 = new BmpAreaButton();
            this.chkDemand = new BmpAreaToggleButton();
            this.chkEmergency = new BmpAreaToggleButton();
            this.keyControl = new BmpAreaKeyControl();
            this.labelWarningIOMaps = new LinkLabel();
            this.SuspendLayout();
            //
            // panelDisplay
            //
            this.panelDisplay.BackColor = SystemColors.ControlDark;
            this.panelDisplay.BorderStyle = BorderStyle.Fixed3D;
            this.panelDisplay.Location = new Point(145, 92);
            this.panelDisplay.Name = "panelDisplay";
            this.panelDisplay.Size = new Size(804, 604);
            this.panelDisplay.TabIndex = 2;
            //
            // panelMenu
            //
            this.panelMenu.AutoSize = true;
            this.panelMenu.BackColor = Color.Transparent;
            this.panelMenu.Location = new Point(144, 54);
            this.panelMenu.Name = "panelMenu";
            this.panelMenu.Size = new Size(266, 24);
            this.panelMenu.TabIndex = 19;
            //
            // buttonClose
            //
            this.buttonClose.CornerRadius = 30;
            this.buttonClose.Location = new Point(1014, 153);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(66, 70);
            this.buttonClose.TabIndex = 21;
            this.buttonClose.Text = "bmpAreaButton1";
            this.toolTip1.SetToolTip(this.buttonClose, "Close");
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            //
            // ledIndicator4
            //
            this.ledIndicator4.Location = new Point(56, 278);
            this.ledIndicator4.Name = "ledIndicator4";
            this.ledIndicator4.Size = new Size(23, 23);
            this.ledIndicator4.State = 0;
            this.ledIndicator4.TabIndex = 20;
            this.ledIndicator4.Text = "ledProcess";
            //
            // ledIndicator3
            //
            this.ledIndicator3.Location = new Point(56, 251);
            this.ledIndicator3.Name = "ledIndicator3";
            this.ledIndicator3.Size = new Size(23, 23);
            this.ledIndicator3.State = 0;
            this.ledIndicator3.TabIndex = 20;
            this.ledIndicator3.Text = "ledMotion";
            //
            // ledIndicator2
            //
            this.ledIndicator2.Location = new Point(56, 224);
            this.ledIndicator2.Name = "ledIndicator2";
            this.ledIndicator2.Size = new Size(23, 23);
            this.ledIndicator2.State = 0;
            this.ledIndicator2.TabIndex = 20;
            this.ledIndicator2.Text = "ledError";
            //
            // ledIndicator1
            //
            this.ledIndicator1.Location = new Point(56, 196);
            this.ledIndicator1.Name = "ledIndicator1";
            this.ledIndicator1.Size = new Size(23, 23);
            this.ledIndicator1.State = 0;
            this.ledIndicator1.TabIndex = 20;
            this.ledIndicator1.Text = "ledRun";
            //
            // btnJ1Plus
            //
            this.btnJ1Plus.CornerRadius = 0;
            this.btnJ1Plus.Location = new Point(1017, 245);
            this.btnJ1Plus.Name = "btnJ1Plus";
            this.btnJ1Plus.Size = new Size(56, 56);
            this.btnJ1Plus.TabIndex = 18;
            this.btnJ1Plus.Text = "bmpAreaButton1";
            this.btnJ1Plus.UseVisualStyleBackColor = true;
            this.btnJ1Plus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ1Plus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ2Plus
            //
            this.btnJ2Plus.CornerRadius = 0;
            this.btnJ2Plus.Location = new Point(1017, 301);
            this.btnJ2Plus.Name = "btnJ2Plus";
            this.btnJ2Plus.Size = new Size(56, 56);
            this.btnJ2Plus.TabIndex = 18;
            this.btnJ2Plus.Text = "bmpAreaButton1";
            this.btnJ2Plus.UseVisualStyleBackColor = true;
            this.btnJ2Plus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ2Plus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ3Plus
            //
            this.btnJ3Plus.CornerRadius = 0;
            this.btnJ3Plus.Location = new Point(1017, 357);
            this.btnJ3Plus.Name = "btnJ3Plus";
            this.btnJ3Plus.Size = new Size(56, 56);
            this.btnJ3Plus.TabIndex = 18;
            this.btnJ3Plus.Text = "bmpAreaButton1";
            this.btnJ3Plus.UseVisualStyleBackColor = true;
            this.btnJ3Plus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ3Plus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ4Plus
            //
            this.btnJ4Plus.CornerRadius = 0;
            this.btnJ4Plus.Location = new Point(1017, 413);
            this.btnJ4Plus.Name = "btnJ4Plus";
            this.btnJ4Plus.Size = new Size(56, 56);
            this.btnJ4Plus.TabIndex = 18;
            this.btnJ4Plus.Text = "bmpAreaButton1";
            this.btnJ4Plus.UseVisualStyleBackColor = true;
            this.btnJ4Plus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ4Plus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ5Plus
            //
            this.btnJ5Plus.CornerRadius = 0;
            this.btnJ5Plus.Location = new Point(1017, 469);
            this.btnJ5Plus.Name = "btnJ5Plus";
            this.btnJ5Plus.Size = new Size(56, 56);
            this.btnJ5Plus.TabIndex = 18;
            this.btnJ5Plus.Text = "bmpAreaButton1";
            this.btnJ5Plus.UseVisualStyleBackColor = true;
            this.btnJ5Plus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ5Plus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ6Plus
            //
            this.btnJ6Plus.CornerRadius = 0;
            this.btnJ6Plus.Location = new Point(1017, 525);
            this.btnJ6Plus.Name = "btnJ6Plus";
            this.btnJ6Plus.Size = new Size(56, 56);
            this.btnJ6Plus.TabIndex = 18;
            this.btnJ6Plus.Text = "bmpAreaButton1";
            this.btnJ6Plus.UseVisualStyleBackColor = true;
            this.btnJ6Plus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ6Plus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnSecond
            //
            this.btnSecond.CornerRadius = 0;
            this.btnSecond.Location = new Point(961, 581);
            this.btnSecond.Name = "btnSecond";
            this.btnSecond.Size = new Size(56, 56);
            this.btnSecond.TabIndex = 18;
            this.btnSecond.Text = "bmpAreaButton1";
            this.btnSecond.UseVisualStyleBackColor = true;
            this.btnSecond.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnSecond.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ6Minus
            //
            this.btnJ6Minus.CornerRadius = 0;
            this.btnJ6Minus.Location = new Point(961, 525);
            this.btnJ6Minus.Name = "btnJ6Minus";
            this.btnJ6Minus.Size = new Size(56, 56);
            this.btnJ6Minus.TabIndex = 18;
            this.btnJ6Minus.Text = "bmpAreaButton1";
            this.btnJ6Minus.UseVisualStyleBackColor = true;
            this.btnJ6Minus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ6Minus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ5Minus
            //
            this.btnJ5Minus.CornerRadius = 0;
            this.btnJ5Minus.Location = new Point(961, 469);
            this.btnJ5Minus.Name = "btnJ5Minus";
            this.btnJ5Minus.Size = new Size(56, 56);
            this.btnJ5Minus.TabIndex = 18;
            this.btnJ5Minus.Text = "bmpAreaButton1";
            this.btnJ5Minus.UseVisualStyleBackColor = true;
            this.btnJ5Minus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ5Minus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ4Minus
            //
            this.btnJ4Minus.CornerRadius = 0;
            this.btnJ4Minus.Location = new Point(961, 413);
            this.btnJ4Minus.Name = "btnJ4Minus";
            this.btnJ4Minus.Size = new Size(56, 56);
            this.btnJ4Minus.TabIndex = 18;
            this.btnJ4Minus.Text = "bmpAreaButton1";
            this.btnJ4Minus.UseVisualStyleBackColor = true;
            this.btnJ4Minus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ4Minus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ3Minus
            //
            this.btnJ3Minus.CornerRadius = 0;
            this.btnJ3Minus.Location = new Point(961, 357);
            this.btnJ3Minus.Name = "btnJ3Minus";
            this.btnJ3Minus.Size = new Size(56, 56);
            this.btnJ3Minus.TabIndex = 18;
            this.btnJ3Minus.Text = "bmpAreaButton1";
            this.btnJ3Minus.UseVisualStyleBackColor = true;
            this.btnJ3Minus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ3Minus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ2Minus
            //
            this.btnJ2Minus.CornerRadius = 0;
            this.btnJ2Minus.Location = new Point(961, 301);
            this.btnJ2Minus.Name = "btnJ2Minus";
            this.btnJ2Minus.Size = new Size(56, 56);
            this.btnJ2Minus.TabIndex = 18;
            this.btnJ2Minus.Text = "bmpAreaButton1";
            this.btnJ2Minus.UseVisualStyleBackColor = true;
            this.btnJ2Minus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ2Minus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJ1Minus
            //
            this.btnJ1Minus.CornerRadius = 0;
            this.btnJ1Minus.Location = new Point(961, 245);
            this.btnJ1Minus.Name = "btnJ1Minus";
            this.btnJ1Minus.Size = new Size(56, 56);
            this.btnJ1Minus.TabIndex = 18;
            this.btnJ1Minus.Text = "bmpAreaButton1";
            this.btnJ1Minus.UseVisualStyleBackColor = true;
            this.btnJ1Minus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJ1Minus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnStop
            //
            this.btnStop.CornerRadius = 0;
            this.btnStop.Location = new Point(961, 132);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(53, 56);
            this.btnStop.TabIndex = 18;
            this.btnStop.Text = "bmpAreaButton1";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnStop.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnStart
            //
            this.btnStart.CornerRadius = 0;
            this.btnStart.Location = new Point(961, 188);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new Size(53, 56);
            this.btnStart.TabIndex = 18;
            this.btnStart.Text = "bmpAreaButton1";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnStart.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnVPlus
            //
            this.btnVPlus.CornerRadius = 0;
            this.btnVPlus.Location = new Point(747, 705);
            this.btnVPlus.Name = "btnVPlus";
            this.btnVPlus.Size = new Size(56, 56);
            this.btnVPlus.TabIndex = 18;
            this.btnVPlus.Text = "bmpAreaButton1";
            this.btnVPlus.UseVisualStyleBackColor = true;
            this.btnVPlus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnVPlus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnVMunus
            //
            this.btnVMunus.CornerRadius = 0;
            this.btnVMunus.Location = new Point(691, 705);
            this.btnVMunus.Name = "btnVMunus";
            this.btnVMunus.Size = new Size(56, 56);
            this.btnVMunus.TabIndex = 18;
            this.btnVMunus.Text = "bmpAreaButton1";
            this.btnVMunus.UseVisualStyleBackColor = true;
            this.btnVMunus.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnVMunus.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnStep
            //
            this.btnStep.CornerRadius = 0;
            this.btnStep.Location = new Point(634, 705);
            this.btnStep.Name = "btnStep";
            this.btnStep.Size = new Size(56, 56);
            this.btnStep.TabIndex = 18;
            this.btnStep.Text = "bmpAreaButton1";
            this.btnStep.UseVisualStyleBackColor = true;
            this.btnStep.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnStep.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnFB
            //
            this.btnFB.CornerRadius = 0;
            this.btnFB.Location = new Point(578, 705);
            this.btnFB.Name = "btnFB";
            this.btnFB.Size = new Size(56, 56);
            this.btnFB.TabIndex = 18;
            this.btnFB.Text = "bmpAreaButton1";
            this.btnFB.UseVisualStyleBackColor = true;
            this.btnFB.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnFB.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnJog
            //
            this.btnJog.CornerRadius = 0;
            this.btnJog.Location = new Point(522, 705);
            this.btnJog.Name = "btnJog";
            this.btnJog.Size = new Size(56, 56);
            this.btnJog.TabIndex = 18;
            this.btnJog.Text = "bmpAreaButton1";
            this.btnJog.UseVisualStyleBackColor = true;
            this.btnJog.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnJog.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnRob
            //
            this.btnRob.CornerRadius = 0;
            this.btnRob.Location = new Point(466, 705);
            this.btnRob.Name = "btnRob";
            this.btnRob.Size = new Size(56, 56);
            this.btnRob.TabIndex = 18;
            this.btnRob.Text = "bmpAreaButton1";
            this.btnRob.UseVisualStyleBackColor = true;
            this.btnRob.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnRob.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnMot
            //
            this.btnMot.CornerRadius = 0;
            this.btnMot.Location = new Point(410, 705);
            this.btnMot.Name = "btnMot";
            this.btnMot.Size = new Size(56, 56);
            this.btnMot.TabIndex = 18;
            this.btnMot.Text = "bmpAreaButton1";
            this.btnMot.UseVisualStyleBackColor = true;
            this.btnMot.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnMot.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnF2
            //
            this.btnF2.CornerRadius = 0;
            this.btnF2.Location = new Point(354, 705);
            this.btnF2.Name = "btnF2";
            this.btnF2.Size = new Size(56, 56);
            this.btnF2.TabIndex = 18;
            this.btnF2.Text = "bmpAreaButton1";
            this.btnF2.UseVisualStyleBackColor = true;
            this.btnF2.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnF2.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnF1
            //
            this.btnF1.CornerRadius = 0;
            this.btnF1.Location = new Point(298, 705);
            this.btnF1.Name = "btnF1";
            this.btnF1.Size = new Size(56, 56);
            this.btnF1.TabIndex = 18;
            this.btnF1.Text = "bmpAreaButton1";
            this.btnF1.UseVisualStyleBackColor = true;
            this.btnF1.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnF1.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnL7
            //
            this.btnL7.CornerRadius = 0;
            this.btnL7.Location = new Point(82, 531);
            this.btnL7.Name = "btnL7";
            this.btnL7.Size = new Size(56, 56);
            this.btnL7.TabIndex = 18;
            this.btnL7.Text = "bmpAreaButton1";
            this.btnL7.UseVisualStyleBackColor = true;
            this.btnL7.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnL7.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnL6
            //
            this.btnL6.CornerRadius = 0;
            this.btnL6.Location = new Point(82, 475);
            this.btnL6.Name = "btnL6";
            this.btnL6.Size = new Size(56, 56);
            this.btnL6.TabIndex = 18;
            this.btnL6.Text = "bmpAreaButton1";
            this.btnL6.UseVisualStyleBackColor = true;
            this.btnL6.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnL6.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnL5
            //
            this.btnL5.CornerRadius = 0;
            this.btnL5.Location = new Point(82, 418);
            this.btnL5.Name = "btnL5";
            this.btnL5.Size = new Size(56, 56);
            this.btnL5.TabIndex = 18;
            this.btnL5.Text = "bmpAreaButton1";
            this.btnL5.UseVisualStyleBackColor = true;
            this.btnL5.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnL5.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnL4
            //
            this.btnL4.CornerRadius = 0;
            this.btnL4.Location = new Point(82, 362);
            this.btnL4.Name = "btnL4";
            this.btnL4.Size = new Size(56, 56);
            this.btnL4.TabIndex = 18;
            this.btnL4.Text = "bmpAreaButton1";
            this.btnL4.UseVisualStyleBackColor = true;
            this.btnL4.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnL4.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnL3
            //
            this.btnL3.CornerRadius = 0;
            this.btnL3.Location = new Point(82, 306);
            this.btnL3.Name = "btnL3";
            this.btnL3.Size = new Size(56, 56);
            this.btnL3.TabIndex = 18;
            this.btnL3.Text = "bmpAreaButton1";
            this.btnL3.UseVisualStyleBackColor = true;
            this.btnL3.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnL3.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnL2
            //
            this.btnL2.CornerRadius = 0;
            this.btnL2.Location = new Point(82, 250);
            this.btnL2.Name = "btnL2";
            this.btnL2.Size = new Size(56, 56);
            this.btnL2.TabIndex = 18;
            this.btnL2.Text = "bmpAreaButton1";
            this.btnL2.UseVisualStyleBackColor = true;
            this.btnL2.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnL2.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // btnL1
            //
            this.btnL1.CornerRadius = 0;
            this.btnL1.Location = new Point(82, 194);
            this.btnL1.Name = "btnL1";
            this.btnL1.Size = new Size(56, 56);
            this.btnL1.TabIndex = 17;
            this.btnL1.Text = "bmpAreaButton1";
            this.btnL1.UseVisualStyleBackColor = true;
            this.btnL1.MouseDown += new MouseEventHandler(this.OnPendantButton_MouseDown);
            this.btnL1.MouseUp += new MouseEventHandler(this.OnPendantButton_MouseUp);
            //
            // chkDemand
            //
            this.chkDemand.Checked = false;
            this.chkDemand.CornerRadius = 0;
            this.chkDemand.Location = new Point(8, 320);
            this.chkDemand.Name = "chkDemand";
            this.chkDemand.Size = new Size(72, 330);
            this.chkDemand.TabIndex = 22;
            this.chkDemand.Text = "chkDemand";
            this.chkDemand.UseVisualStyleBackColor = true;
            this.chkDemand.CheckedChanged += new EventHandler(this.chkDemand_CheckedChanged);
            //
            // chkEmergency
            //
            this.chkEmergency.Checked = false;
            this.chkEmergency.CornerRadius = 51;
            this.chkEmergency.Location = new Point(965, 15);
            this.chkEmergency.Name = "chkEmergency";
            this.chkEmergency.Size = new Size(103, 103);
            this.chkEmergency.TabIndex = 23;
            this.chkEmergency.Text = "chkEmergency";
            this.chkEmergency.UseVisualStyleBackColor = true;
            this.chkEmergency.CheckedChanged += new EventHandler(this.chkEmergency_CheckedChanged);
            //
            // keyControl
            //
            this.keyControl.Location = new Point(32, 76);
            this.keyControl.Name = "keyControl";
            this.keyControl.Size = new Size(74, 91);
            this.keyControl.State = 0;
            this.keyControl.TabIndex = 24;
            this.keyControl.Text = "keyControl";
            this.keyControl.StateChanged += new EventHandler(this.keyControl_StateChanged);
            //
            // labelWarningIOMaps
            //
            this.labelWarningIOMaps.ActiveLinkColor = Color.Yellow;
            this.labelWarningIOMaps.BackColor = Color.Transparent;
            this.labelWarningIOMaps.ForeColor = Color.White;
            this.labelWarningIOMaps.Image = Resources.Warning_16;
            this.labelWarningIOMaps.ImageAlign = ContentAlignment.MiddleLeft;
            this.labelWarningIOMaps.LinkBehavior = LinkBehavior.HoverUnderline;
            this.labelWarningIOMaps.LinkColor = Color.White;
            this.labelWarningIOMaps.Location = new Point(719, 54);
            this.labelWarningIOMaps.Name = "labelWarningIOMaps";
            this.labelWarningIOMaps.Size = new Size(125, 24);
            this.labelWarningIOMaps.TabIndex = 25;
            this.labelWarningIOMaps.TabStop = true;
            this.labelWarningIOMaps.Text = "Enable I/O mappings";
            this.labelWarningIOMaps.TextAlign = ContentAlignment.MiddleRight;
            this.labelWarningIOMaps.UseMnemonic = false;
            this.labelWarningIOMaps.Visible = false;
            this.labelWarningIOMaps.Click += new EventHandler(this.labelWarningIOMaps_Click);
            //
            // CaseForm
            //
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackgroundImage = Resources.Pendant_OFF;
            this.BackgroundImageLayout = ImageLayout.Center;
            this.ClientSize = new Size(1083, 777);
            this.Controls.Add(this.labelWarningIOMaps);
            this.Controls.Add(this.keyControl);
            this.Controls.Add(this.chkEmergency);
            this.Controls.Add(this.chkDemand);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.ledIndicator4);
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
            this.Controls.Add(this.btnSecond);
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
            this.Controls.Add(this.btnF2);
            this.Controls.Add(this.btnF1);
            this.Controls.Add(this.btnL7);
            this.Controls.Add(this.btnL6);
            this.Controls.Add(this.btnL5);
            this.Controls.Add(this.btnL4);
            this.Controls.Add(this.btnL3);
            this.Controls.Add(this.btnL2);
            this.Controls.Add(this.btnL1);
            this.Controls.Add(this.panelDisplay);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CaseForm";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "Jalvador pendant";
            this.TransparencyKey = Color.Fuchsia;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Panel panelDisplay;
        private BmpAreaButton btnL1;
        private BmpAreaButton btnL2;
        private BmpAreaButton btnL3;
        private BmpAreaButton btnL4;
        private BmpAreaButton btnL5;
        private BmpAreaButton btnL6;
        private BmpAreaButton btnL7;
        private BmpAreaButton btnF1;
        private BmpAreaButton btnF2;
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
        private BmpAreaButton btnSecond;
        private Panel panelMenu;
        private BmpAreaIndicator ledIndicator1;
        private BmpAreaIndicator ledIndicator2;
        private BmpAreaIndicator ledIndicator3;
        private BmpAreaIndicator ledIndicator4;
        private BmpAreaButton btnStop;
        private BmpAreaButton buttonClose;
        private ToolTip toolTip1;
        private BmpAreaToggleButton chkDemand;
        private BmpAreaToggleButton chkEmergency;
        private BmpAreaKeyControl keyControl;
        private LinkLabel labelWarningIOMaps;
    }
}
