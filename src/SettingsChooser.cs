/*
 * Shows a small dialog before startup where the player picks windowed or fullscreen mode and, for
 * fullscreen, a resolution. The constructor lays out the controls, then fills the resolution list
 * from the display device's modes; after the dialog closes, ChosenSettings turns the current
 * choices into engine settings. Start and Exit close it with OK and Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MTV3D65;
using ComponentFramework.Core;

namespace Stimergy {
    class SettingsChooser : Form {
        IContainer components;
        ComboBox ResolutionChoice;
        Button QuitButton;
        Button StartButton;
        RadioButton WindowedChoice;
        RadioButton FullscreenChoice;
        GroupBox ViewportGroup;

        public SettingsChooser() {
            InitializeComponent();
            FillResolutions();
        }

        void FillResolutions() {
            TVDeviceInfo di = new TVDeviceInfo();

            for (int i = 0; i < di.GetDisplayModeCount(); i++) {
                TV_MODEFORMAT mode = di.GetDisplayMode(i);
                // Only 32-bit modes are kept, and only the first mode of each width and height, so
                // modes differing in other fields appear once.
                if (mode.Format == 32 &&
                    !modes.Any(m=> m.Width == mode.Width && m.Height == mode.Height)) {
                    this.modes.Add(mode);
                }
            }
            // Sorts largest first, by width then height: 1920 x 1080 comes before 1920 x 1050, and
            // both before 1600 x 1200.
            this.modes.Sort((a, b) => (b.Width - a.Width << 16) + (b.Height - a.Height));
            foreach (var mode in modes) {
                this.ResolutionChoice.Items.Add(String.Format("{0} x {1}", mode.Width, mode.Height));
                // Preselects the mode matching the primary screen, falling back to the first,
                // largest mode.
                if (mode.Width == System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width) {
                    if (mode.Height == System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height) {
                        this.ResolutionChoice.SelectedIndex = this.ResolutionChoice.Items.Count - 1;
                    }
                }
            }
            if (this.ResolutionChoice.SelectedIndex == -1) {
                this.ResolutionChoice.SelectedIndex = 0;
            }
        }

        readonly List<TV_MODEFORMAT> modes = new List<TV_MODEFORMAT>();

        /// <summary>
        /// Combo box items were added in the same order as modes, so SelectedIndex picks the
        /// matching mode, also when windowed.
        /// </summary>
        public EngineSettings ChosenSettings {
            get {
                return new EngineSettings() {
                    Fullscreen = this.FullscreenChoice.Checked,
                    FullscreenMode = this.modes[this.ResolutionChoice.SelectedIndex]
                };
            }
        }

        private void FullscreenChoice_CheckedChanged(object sender, EventArgs e) {
            this.ResolutionChoice.Enabled = this.FullscreenChoice.Checked;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent() {
            this.ResolutionChoice = new ComboBox();
            this.QuitButton = new Button();
            this.StartButton = new Button();
            this.WindowedChoice = new RadioButton();
            this.FullscreenChoice = new RadioButton();
            this.ViewportGroup = new GroupBox();
            this.ViewportGroup.SuspendLayout();
            this.SuspendLayout();

            this.ResolutionChoice.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ResolutionChoice.Enabled = false;
            this.ResolutionChoice.FormattingEnabled = true;
            this.ResolutionChoice.Location = new Point(148, 44);
            this.ResolutionChoice.Name = "ResolutionChoice";
            this.ResolutionChoice.Size = new Size(120, 21);
            this.ResolutionChoice.TabIndex = 0;

            this.QuitButton.DialogResult = DialogResult.Cancel;
            this.QuitButton.Location = new Point(218, 110);
            this.QuitButton.Name = "QuitButton";
            this.QuitButton.Size = new Size(75, 23);
            this.QuitButton.TabIndex = 2;
            this.QuitButton.Text = "Exit";
            this.QuitButton.UseVisualStyleBackColor = true;

            this.StartButton.DialogResult = DialogResult.OK;
            this.StartButton.Location = new Point(137, 110);
            this.StartButton.Name = "StartButton";
            this.StartButton.Size = new Size(75, 23);
            this.StartButton.TabIndex = 2;
            this.StartButton.Text = "Start";
            this.StartButton.UseVisualStyleBackColor = true;

            this.WindowedChoice.AutoSize = true;
            this.WindowedChoice.Checked = true;
            this.WindowedChoice.Cursor = Cursors.Default;
            this.WindowedChoice.Location = new Point(13, 21);
            this.WindowedChoice.Name = "WindowedChoice";
            this.WindowedChoice.Size = new Size(115, 17);
            this.WindowedChoice.TabIndex = 3;
            this.WindowedChoice.TabStop = true;
            this.WindowedChoice.Text = "Windowed Mode";
            this.WindowedChoice.UseVisualStyleBackColor = true;

            this.FullscreenChoice.AutoSize = true;
            this.FullscreenChoice.Location = new Point(148, 21);
            this.FullscreenChoice.Name = "FullscreenChoice";
            this.FullscreenChoice.Size = new Size(110, 17);
            this.FullscreenChoice.TabIndex = 3;
            this.FullscreenChoice.Text = "Fullscreen Mode";
            this.FullscreenChoice.UseVisualStyleBackColor = true;
            this.FullscreenChoice.CheckedChanged += new EventHandler(this.FullscreenChoice_CheckedChanged);

            this.ViewportGroup.Controls.Add(this.ResolutionChoice);
            this.ViewportGroup.Controls.Add(this.FullscreenChoice);
            this.ViewportGroup.Controls.Add(this.WindowedChoice);
            this.ViewportGroup.Location = new Point(12, 12);
            this.ViewportGroup.Name = "ViewportGroup";
            this.ViewportGroup.Size = new Size(281, 78);
            this.ViewportGroup.TabIndex = 4;
            this.ViewportGroup.TabStop = false;
            this.ViewportGroup.Text = "Viewport Settings";

            this.AcceptButton = this.StartButton;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.QuitButton;
            this.ClientSize = new Size(305, 149);
            this.Controls.Add(this.ViewportGroup);
            this.Controls.Add(this.StartButton);
            this.Controls.Add(this.QuitButton);
            this.Font = new Font("Segoe UI", 8.25f);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "SettingsChooser";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Settings Chooser";
            this.ViewportGroup.ResumeLayout(false);
            this.ViewportGroup.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
