/*
 * A settings dialog for timestamp-server credentials and an optional signature image, kept in a
 * configuration object that IOManager loads and saves. On load, the stored configuration fills the
 * controls. Checkbox and file-picker handlers then write changes into currentConfig. The Save
 * button copies the text fields in, checks the input and persists the result only when every check
 * passes. Cancel closes without saving.
 */
using Pdf_Sign.IO;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Pdf_Sign.Dialogs
{
    public class KonfiguraceDialog : Form
    {
        /// <summary>
        /// Holds the configuration read at load, or a new empty one when none exists; it is only
        /// read while populating the controls.
        /// </summary>
        private ConfigurationStruct lastConfig;
        /// <summary>
        /// The object that the handlers edit and the Save button passes to
        /// IOManager.SaveKonfiguration.
        /// </summary>
        private ConfigurationStruct currentConfig;

        private GroupBox groupBox1;
        private TextBox heslo2TextBox;
        private Label label2;
        private TextBox hesloTextBox;
        private Label hesloLabel;
        private TextBox usernameTextBox;
        private Label label1;
        private Label urlTimeStampLabel;
        private CheckBox casoveRazitkoCheckBox;
        private TextBox urlTextBox;
        private GroupBox groupBox2;
        private PictureBox grafickyPrvekImageBox;
        private Button grafickyPrvekButton;
        private Label grafickyPrvekLabel;
        private CheckBox grafickyPrvekCheckBox;
        private OpenFileDialog openFileDialog;
        private Button ulozitButton;
        private Button zrusitButton;
        private IContainer components = null;

        public KonfiguraceDialog()
        {
            InitializeComponent();
            // Created here so the checkbox handlers have an object to write to, even when no saved
            // configuration exists.
            currentConfig = new ConfigurationStruct();
        }

        private void KonfiguraceDialog_Load(object sender, EventArgs e)
        {
            if (IOManager.ExistKonfiguration())
            {
                lastConfig = IOManager.LoadKonfiguration();
                currentConfig = lastConfig;

                // Runs before the checkbox is set from the saved value, so the fields first follow
                // the designer default of unchecked. Assigning Checked below raises CheckedChanged
                // when the value differs, which toggles the fields again.
                ToggleTimeStampElements(casoveRazitkoCheckBox.Checked);
                 
                // The URL, username and checkbox state are restored only for a non-empty username
                // that PasswordRepository reports as known. Otherwise the controls keep their
                // designer defaults.
                if(!string.IsNullOrEmpty(lastConfig.UsernameCasoveRazitko) && 
                    PasswordRepository.Exist(lastConfig.UsernameCasoveRazitko))  
                {
                    casoveRazitkoCheckBox.Checked = lastConfig.PouzitCasoveRazitko;
                    urlTextBox.Text = lastConfig.UrlCasovehoRazitka;
                    usernameTextBox.Text = lastConfig.UsernameCasoveRazitko;
                }
 
                // Setting Checked here can fire grafickyPrvekCheckBox_CheckedChanged, which also
                // updates the button state and currentConfig.PouzitgrafickyPrvek.
                grafickyPrvekCheckBox.Checked = lastConfig.PouzitgrafickyPrvek;
                if (lastConfig.PouzitgrafickyPrvek)
                {
                    if (lastConfig.GrafickyPrvekData != null)
                        grafickyPrvekImageBox.Image = Image.FromStream(new MemoryStream(Convert.FromBase64String(lastConfig.GrafickyPrvekData)));

                    grafickyPrvekButton.Enabled = true;
                }
                else
                    grafickyPrvekButton.Enabled = false;
            }
            else
            {
                lastConfig = new ConfigurationStruct();

                grafickyPrvekButton.Enabled = false;
                ToggleTimeStampElements(casoveRazitkoCheckBox.Checked);
            }
        }


        private void ToggleTimeStampElements(bool enable)
        {
            urlTextBox.Enabled = enable;
            usernameTextBox.Enabled = enable;
            hesloTextBox.Enabled = enable;
            heslo2TextBox.Enabled = enable;
        }

        private void grafickyPrvekButton_Click(object sender, EventArgs e)
        {
            var result = openFileDialog.ShowDialog();
            // Either OK or Yes counts as accepting the chosen file.
            if (result == DialogResult.OK || result == DialogResult.Yes)
            {
                var bytes = File.ReadAllBytes(openFileDialog.FileName);
                // The raw file bytes are stored as Base64, the same form that the load path
                // decodes.
                currentConfig.GrafickyPrvekData = Convert.ToBase64String(bytes);
                grafickyPrvekImageBox.Image = Image.FromFile(openFileDialog.FileName);
            }
        }
        private void zrusitButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void grafickyPrvekCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if(grafickyPrvekCheckBox.Checked)
            {
                grafickyPrvekButton.Enabled = true;    
            }
            else
            {
                grafickyPrvekButton.Enabled = false;
                // Only the preview is cleared, and GrafickyPrvekData is left as it was, so
                // re-checking the box still passes the image check on save.
                grafickyPrvekImageBox.Image = null;
            }

            currentConfig.PouzitgrafickyPrvek = grafickyPrvekCheckBox.Checked;
        }
        private void casoveRazitkoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ToggleTimeStampElements(casoveRazitkoCheckBox.Checked);
            currentConfig.PouzitCasoveRazitko = casoveRazitkoCheckBox.Checked;
        }
        private void ulozitButton_Click(object sender, EventArgs e)
        {
            // Every field is copied before validation, so IsPasswordSpecified below sees the typed
            // password.
            currentConfig.PasswordCasoveRazitko = hesloTextBox.Text;
            currentConfig.UsernameCasoveRazitko = usernameTextBox.Text;

            currentConfig.PouzitCasoveRazitko = casoveRazitkoCheckBox.Checked;
            currentConfig.PouzitgrafickyPrvek = grafickyPrvekCheckBox.Checked;
            currentConfig.UrlCasovehoRazitka = urlTextBox.Text;

            // With timestamping off, none of the URL, username or password checks run.
            if(currentConfig.PouzitCasoveRazitko && currentConfig.IsPasswordSpecified())
            {
                if (string.IsNullOrEmpty(urlTextBox.Text))
                {
                    MessageBox.Show("Nebyla zadána url adresa pro server časového razítka.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (!Uri.TryCreate(urlTextBox.Text, UriKind.Absolute, out Uri uri) 
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) )
                {
                    MessageBox.Show("Url adresa servru pro časové razítko není ve správnem formátu.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                currentConfig.UrlCasovehoRazitka = urlTextBox.Text;

                if (string.IsNullOrEmpty(usernameTextBox.Text))
                {
                    MessageBox.Show("Nebylo zadáno uživatelské jméno pro časové razítko.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                currentConfig.UsernameCasoveRazitko = usernameTextBox.Text;

                // Both password boxes must be filled before they are compared for equality.
                if (string.IsNullOrEmpty(hesloTextBox.Text) || string.IsNullOrEmpty(heslo2TextBox.Text))
                {
                    MessageBox.Show("Nebylo zadáno hesla pro časové razítko.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (hesloTextBox.Text != heslo2TextBox.Text)
                {
                    MessageBox.Show("Heslo pro časové razítko se nezhoduje.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                currentConfig.PasswordCasoveRazitko = hesloTextBox.Text;
            }

            // With the image option enabled but no file ever picked, saving is refused.
            if(currentConfig.PouzitgrafickyPrvek && currentConfig.GrafickyPrvekData == null)
            {
                MessageBox.Show("Nebyl vybrán grafický prvek pro podpis.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            // Reached only after every check has passed; each failed check returns early and
            // leaves the dialog open.
            IOManager.SaveKonfiguration(currentConfig);

            Close();
        }

        /// <summary>
        /// Releases the components container as well as the base form resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the two group boxes, wires the CheckedChanged, Click and Load handlers, and
        /// batches layout between the Suspend and Resume calls.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(KonfiguraceDialog));
            this.groupBox1 = new GroupBox();
            this.heslo2TextBox = new TextBox();
            this.label2 = new Label();
            this.hesloTextBox = new TextBox();
            this.hesloLabel = new Label();
            this.usernameTextBox = new TextBox();
            this.label1 = new Label();
            this.urlTimeStampLabel = new Label();
            this.casoveRazitkoCheckBox = new CheckBox();
            this.urlTextBox = new TextBox();
            this.groupBox2 = new GroupBox();
            this.grafickyPrvekImageBox = new PictureBox();
            this.grafickyPrvekButton = new Button();
            this.grafickyPrvekLabel = new Label();
            this.grafickyPrvekCheckBox = new CheckBox();
            this.openFileDialog = new OpenFileDialog();
            this.ulozitButton = new Button();
            this.zrusitButton = new Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((ISupportInitialize)this.grafickyPrvekImageBox).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.heslo2TextBox);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.hesloTextBox);
            this.groupBox1.Controls.Add(this.hesloLabel);
            this.groupBox1.Controls.Add(this.usernameTextBox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.urlTimeStampLabel);
            this.groupBox1.Controls.Add(this.casoveRazitkoCheckBox);
            this.groupBox1.Controls.Add(this.urlTextBox);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(521, 144);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Server Poskytující časová razitka";
            // 
            // heslo2TextBox
            // 
            this.heslo2TextBox.Location = new Point(364, 110);
            this.heslo2TextBox.Name = "heslo2TextBox";
            this.heslo2TextBox.PasswordChar = '*';
            this.heslo2TextBox.Size = new Size(149, 20);
            this.heslo2TextBox.TabIndex = 9;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(268, 113);
            this.label2.Name = "label2";
            this.label2.Size = new Size(81, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Potvrzení hesla";
            // 
            // hesloTextBox
            // 
            this.hesloTextBox.Location = new Point(102, 110);
            this.hesloTextBox.Name = "hesloTextBox";
            this.hesloTextBox.PasswordChar = '*';
            this.hesloTextBox.Size = new Size(149, 20);
            this.hesloTextBox.TabIndex = 7;
            // 
            // hesloLabel
            // 
            this.hesloLabel.AutoSize = true;
            this.hesloLabel.Location = new Point(6, 113);
            this.hesloLabel.Name = "hesloLabel";
            this.hesloLabel.Size = new Size(34, 13);
            this.hesloLabel.TabIndex = 6;
            this.hesloLabel.Text = "Heslo";
            // 
            // usernameTextBox
            // 
            this.usernameTextBox.Location = new Point(102, 79);
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.Size = new Size(149, 20);
            this.usernameTextBox.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 82);
            this.label1.Name = "label1";
            this.label1.Size = new Size(93, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Uživatelské jméno";
            // 
            // urlTimeStampLabel
            // 
            this.urlTimeStampLabel.AutoSize = true;
            this.urlTimeStampLabel.Location = new Point(6, 51);
            this.urlTimeStampLabel.Name = "urlTimeStampLabel";
            this.urlTimeStampLabel.Size = new Size(52, 13);
            this.urlTimeStampLabel.TabIndex = 2;
            this.urlTimeStampLabel.Text = "Url služby";
            // 
            // casoveRazitkoCheckBox
            // 
            this.casoveRazitkoCheckBox.AutoSize = true;
            this.casoveRazitkoCheckBox.Location = new Point(7, 20);
            this.casoveRazitkoCheckBox.Name = "casoveRazitkoCheckBox";
            this.casoveRazitkoCheckBox.Size = new Size(181, 17);
            this.casoveRazitkoCheckBox.TabIndex = 1;
            this.casoveRazitkoCheckBox.Text = "Připojit k podpisu časové razítko";
            this.casoveRazitkoCheckBox.UseVisualStyleBackColor = true;
            this.casoveRazitkoCheckBox.CheckedChanged += new EventHandler(this.casoveRazitkoCheckBox_CheckedChanged);
            // 
            // urlTextBox
            // 
            this.urlTextBox.Location = new Point(102, 48);
            this.urlTextBox.Name = "urlTextBox";
            this.urlTextBox.Size = new Size(411, 20);
            this.urlTextBox.TabIndex = 3;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.grafickyPrvekImageBox);
            this.groupBox2.Controls.Add(this.grafickyPrvekButton);
            this.groupBox2.Controls.Add(this.grafickyPrvekLabel);
            this.groupBox2.Controls.Add(this.grafickyPrvekCheckBox);
            this.groupBox2.Location = new Point(12, 162);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(521, 103);
            this.groupBox2.TabIndex = 10;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Nastavení grafické podoby podpisu";
            // 
            // grafickyPrvekImageBox
            // 
            this.grafickyPrvekImageBox.Location = new Point(271, 15);
            this.grafickyPrvekImageBox.Name = "grafickyPrvekImageBox";
            this.grafickyPrvekImageBox.Size = new Size(78, 78);
            this.grafickyPrvekImageBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.grafickyPrvekImageBox.TabIndex = 12;
            this.grafickyPrvekImageBox.TabStop = false;
            // 
            // grafickyPrvekButton
            // 
            this.grafickyPrvekButton.Location = new Point(146, 45);
            this.grafickyPrvekButton.Name = "grafickyPrvekButton";
            this.grafickyPrvekButton.Size = new Size(75, 23);
            this.grafickyPrvekButton.TabIndex = 13;
            this.grafickyPrvekButton.Text = "Zvolit soubor";
            this.grafickyPrvekButton.UseVisualStyleBackColor = true;
            this.grafickyPrvekButton.Click += new EventHandler(this.grafickyPrvekButton_Click);
            // 
            // grafickyPrvekLabel
            // 
            this.grafickyPrvekLabel.AutoSize = true;
            this.grafickyPrvekLabel.Location = new Point(6, 50);
            this.grafickyPrvekLabel.Name = "grafickyPrvekLabel";
            this.grafickyPrvekLabel.Size = new Size(113, 13);
            this.grafickyPrvekLabel.TabIndex = 12;
            this.grafickyPrvekLabel.Text = "Vyberte grafický prvek";
            // 
            // grafickyPrvekCheckBox
            // 
            this.grafickyPrvekCheckBox.AutoSize = true;
            this.grafickyPrvekCheckBox.Location = new Point(9, 19);
            this.grafickyPrvekCheckBox.Name = "grafickyPrvekCheckBox";
            this.grafickyPrvekCheckBox.Size = new Size(177, 17);
            this.grafickyPrvekCheckBox.TabIndex = 11;
            this.grafickyPrvekCheckBox.Text = "Připojit k podpisu grafický prvek";
            this.grafickyPrvekCheckBox.UseVisualStyleBackColor = true;
            this.grafickyPrvekCheckBox.CheckedChanged += new EventHandler(this.grafickyPrvekCheckBox_CheckedChanged);
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileName = "Vyhledat soubor";
            this.openFileDialog.Filter = "Transparentní obrázky (*.jpg; *.jpeg; *.png; *.bmp)|*.jpg; *.jpeg; *.png; *.bmp";
            // 
            // ulozitButton
            // 
            this.ulozitButton.Location = new Point(377, 271);
            this.ulozitButton.Name = "ulozitButton";
            this.ulozitButton.Size = new Size(75, 23);
            this.ulozitButton.TabIndex = 14;
            this.ulozitButton.Text = "Uložit";
            this.ulozitButton.UseVisualStyleBackColor = true;
            this.ulozitButton.Click += new EventHandler(this.ulozitButton_Click);
            // 
            // zrusitButton
            // 
            this.zrusitButton.Location = new Point(458, 271);
            this.zrusitButton.Name = "zrusitButton";
            this.zrusitButton.Size = new Size(75, 23);
            this.zrusitButton.TabIndex = 15;
            this.zrusitButton.Text = "Zrušit";
            this.zrusitButton.UseVisualStyleBackColor = true;
            this.zrusitButton.Click += new EventHandler(this.zrusitButton_Click);
            // 
            // KonfiguraceDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(541, 306);
            this.Controls.Add(this.zrusitButton);
            this.Controls.Add(this.ulozitButton);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "KonfiguraceDialog";
            this.Text = "Konfigurace";
            this.Load += new EventHandler(this.KonfiguraceDialog_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((ISupportInitialize)this.grafickyPrvekImageBox).EndInit();
            this.ResumeLayout(false);
        }
    }
}
