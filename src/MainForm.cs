/*
 * Enrolls and identifies fingerprints through a Windows Forms window and stores the templates in
 * SQL Server. On load, the ISL API lists the attached sensors into the sensor combo box. The open
 * button then initializes the IDI API, opens the chosen sensor, hooks the identification and image
 * events, and loads the FPE database. The enroll button closes that sensor, extracts a template
 * with the FPE API, asks for an employee number in a dialog, inserts the template and registers it
 * as a reference, then reopens the sensor. The load button pushes every stored template to the
 * sensor, and each identification result fills the tag box, whose change looks the tag up in the
 * database.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;

using Itworks.Idworks;

using Itworks.Idworks.IdiWrapper;
using Itworks.Idworks.IslWrapper;
using Itworks.Idworks.FpeWrapper;


using System.Data.SqlClient;

using CauHinhSerVer_version2;
using CSharp;

namespace DLLsSampleCSharp
{
    public class MainForm : Form
    {
        private System.Windows.Forms.Button button_InitIdiOpen;
        private System.Windows.Forms.Label label_OemInfo;
        private System.Windows.Forms.TextBox textBox_OemInfo;
        private System.Windows.Forms.GroupBox groupBox_Settings;
        private System.Windows.Forms.GroupBox groupBox_Message;
        private System.Windows.Forms.Label label_KeyCode;
        private System.Windows.Forms.TextBox textBox_KeyCode;
        private System.Windows.Forms.Button button_Databuild;
        internal System.Windows.Forms.TextBox logTextBox;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label_SensorType;
        private System.Windows.Forms.Button button_InitFpeOpen;
        private System.Windows.Forms.ComboBox comboBox_SensorType;
        private System.Windows.Forms.Label label_Status;
        private System.Windows.Forms.TextBox textBox_UserTag;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Native handles for the IDI sensor and the FPE processor. Zero means not initialized, so
        /// each click handler initializes its API only while its handle is still zero.
        /// </summary>
        uint nSensor = 0, nProcessor = 0;
        clsKetNoi ketNoi = new clsKetNoi();
        /// <summary>
        /// Opened from ketNoi in MainForm_Load and shared by the enrollment insert and the
        /// Databuild read.
        /// </summary>
        SqlConnection sqlcnn = null;
        public string manhanvien_finger = null;
        /// <summary>
        /// Employee number set through GetMaNhanVien by the selection dialog. It becomes the Tag of
        /// the next enrolled fingerprint, and keeps its previous value if the dialog never calls
        /// back.
        /// </summary>
        public int input_id = 0;
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the designer components before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. The Load database button starts disabled and is enabled only
        /// after the sensor opens, and the tag box's TextChanged event drives the database lookup.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBox_SensorType = new System.Windows.Forms.ComboBox();
            this.button_InitFpeOpen = new System.Windows.Forms.Button();
            this.label_SensorType = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.logTextBox = new System.Windows.Forms.TextBox();
            this.button_Databuild = new System.Windows.Forms.Button();
            this.textBox_KeyCode = new System.Windows.Forms.TextBox();
            this.label_KeyCode = new System.Windows.Forms.Label();
            this.groupBox_Message = new System.Windows.Forms.GroupBox();
            this.groupBox_Settings = new System.Windows.Forms.GroupBox();
            this.textBox_UserTag = new System.Windows.Forms.TextBox();
            this.textBox_OemInfo = new System.Windows.Forms.TextBox();
            this.label_OemInfo = new System.Windows.Forms.Label();
            this.button_InitIdiOpen = new System.Windows.Forms.Button();
            this.label_Status = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox_Message.SuspendLayout();
            this.groupBox_Settings.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBox_SensorType
            // 
            this.comboBox_SensorType.Location = new System.Drawing.Point(112, 24);
            this.comboBox_SensorType.Name = "comboBox_SensorType";
            this.comboBox_SensorType.Size = new System.Drawing.Size(184, 21);
            this.comboBox_SensorType.TabIndex = 1;
            // 
            // button_InitFpeOpen
            // 
            this.button_InitFpeOpen.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button_InitFpeOpen.Location = new System.Drawing.Point(320, 56);
            this.button_InitFpeOpen.Name = "button_InitFpeOpen";
            this.button_InitFpeOpen.Size = new System.Drawing.Size(150, 30);
            this.button_InitFpeOpen.TabIndex = 2;
            this.button_InitFpeOpen.Text = "Enroll fingerprint";
            this.button_InitFpeOpen.Click += new System.EventHandler(this.button_InitFpeOpen_Click);
            // 
            // label_SensorType
            // 
            this.label_SensorType.AutoSize = true;
            this.label_SensorType.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label_SensorType.Location = new System.Drawing.Point(16, 27);
            this.label_SensorType.Name = "label_SensorType";
            this.label_SensorType.Size = new System.Drawing.Size(66, 13);
            this.label_SensorType.TabIndex = 0;
            this.label_SensorType.Text = "Sensor type";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Location = new System.Drawing.Point(488, 16);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(136, 168);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // logTextBox
            // 
            this.logTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logTextBox.Location = new System.Drawing.Point(3, 16);
            this.logTextBox.Multiline = true;
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.ReadOnly = true;
            this.logTextBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.logTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.logTextBox.Size = new System.Drawing.Size(610, 233);
            this.logTextBox.TabIndex = 0;
            // 
            // button_Databuild
            // 
            this.button_Databuild.Enabled = false;
            this.button_Databuild.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button_Databuild.Location = new System.Drawing.Point(320, 96);
            this.button_Databuild.Name = "button_Databuild";
            this.button_Databuild.Size = new System.Drawing.Size(150, 30);
            this.button_Databuild.TabIndex = 4;
            this.button_Databuild.Text = "Load database";
            this.button_Databuild.Click += new System.EventHandler(this.button_Databuild_Click);
            // 
            // textBox_KeyCode
            // 
            this.textBox_KeyCode.Location = new System.Drawing.Point(112, 56);
            this.textBox_KeyCode.Name = "textBox_KeyCode";
            this.textBox_KeyCode.Size = new System.Drawing.Size(184, 20);
            this.textBox_KeyCode.TabIndex = 3;
            this.textBox_KeyCode.Text = "YOUR-KEY-CODE";
            // 
            // label_KeyCode
            // 
            this.label_KeyCode.AutoSize = true;
            this.label_KeyCode.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label_KeyCode.Location = new System.Drawing.Point(16, 59);
            this.label_KeyCode.Name = "label_KeyCode";
            this.label_KeyCode.Size = new System.Drawing.Size(52, 13);
            this.label_KeyCode.TabIndex = 2;
            this.label_KeyCode.Text = "Key code";
            // 
            // groupBox_Message
            // 
            this.groupBox_Message.Controls.Add(this.logTextBox);
            this.groupBox_Message.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox_Message.Location = new System.Drawing.Point(8, 200);
            this.groupBox_Message.Name = "groupBox_Message";
            this.groupBox_Message.Size = new System.Drawing.Size(616, 252);
            this.groupBox_Message.TabIndex = 5;
            this.groupBox_Message.TabStop = false;
            this.groupBox_Message.Text = "Messages";
            // 
            // groupBox_Settings
            // 
            this.groupBox_Settings.Controls.Add(this.textBox_UserTag);
            this.groupBox_Settings.Controls.Add(this.textBox_OemInfo);
            this.groupBox_Settings.Controls.Add(this.textBox_KeyCode);
            this.groupBox_Settings.Controls.Add(this.label_SensorType);
            this.groupBox_Settings.Controls.Add(this.label_KeyCode);
            this.groupBox_Settings.Controls.Add(this.comboBox_SensorType);
            this.groupBox_Settings.Controls.Add(this.label_OemInfo);
            this.groupBox_Settings.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox_Settings.Location = new System.Drawing.Point(8, 8);
            this.groupBox_Settings.Name = "groupBox_Settings";
            this.groupBox_Settings.Size = new System.Drawing.Size(304, 152);
            this.groupBox_Settings.TabIndex = 0;
            this.groupBox_Settings.TabStop = false;
            this.groupBox_Settings.Text = "Device";
            // 
            // textBox_UserTag
            // 
            this.textBox_UserTag.Location = new System.Drawing.Point(112, 120);
            this.textBox_UserTag.Name = "textBox_UserTag";
            this.textBox_UserTag.Size = new System.Drawing.Size(184, 20);
            this.textBox_UserTag.TabIndex = 6;
            this.textBox_UserTag.TabStop = false;
            this.textBox_UserTag.TextChanged += new System.EventHandler(this.textBox_UserTag_TextChanged);
            // 
            // textBox_OemInfo
            // 
            this.textBox_OemInfo.Location = new System.Drawing.Point(112, 88);
            this.textBox_OemInfo.Name = "textBox_OemInfo";
            this.textBox_OemInfo.Size = new System.Drawing.Size(184, 20);
            this.textBox_OemInfo.TabIndex = 5;
            this.textBox_OemInfo.Text = "YOUR-OEM-INFO";
            // 
            // label_OemInfo
            // 
            this.label_OemInfo.AutoSize = true;
            this.label_OemInfo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label_OemInfo.Location = new System.Drawing.Point(16, 91);
            this.label_OemInfo.Name = "label_OemInfo";
            this.label_OemInfo.Size = new System.Drawing.Size(54, 13);
            this.label_OemInfo.TabIndex = 4;
            this.label_OemInfo.Text = "OEM info";
            // 
            // button_InitIdiOpen
            // 
            this.button_InitIdiOpen.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button_InitIdiOpen.Location = new System.Drawing.Point(320, 16);
            this.button_InitIdiOpen.Name = "button_InitIdiOpen";
            this.button_InitIdiOpen.Size = new System.Drawing.Size(150, 30);
            this.button_InitIdiOpen.TabIndex = 1;
            this.button_InitIdiOpen.Text = "Open sensor";
            this.button_InitIdiOpen.Click += new System.EventHandler(this.button_InitIdiOpen_Click);
            // 
            // label_Status
            // 
            this.label_Status.AutoSize = true;
            this.label_Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_Status.ForeColor = System.Drawing.Color.Red;
            this.label_Status.Location = new System.Drawing.Point(16, 168);
            this.label_Status.Name = "label_Status";
            this.label_Status.Size = new System.Drawing.Size(0, 24);
            this.label_Status.TabIndex = 6;
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(632, 460);
            this.Controls.Add(this.label_Status);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.groupBox_Message);
            this.Controls.Add(this.button_Databuild);
            this.Controls.Add(this.button_InitFpeOpen);
            this.Controls.Add(this.button_InitIdiOpen);
            this.Controls.Add(this.groupBox_Settings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fingerprint enrollment";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox_Message.ResumeLayout(false);
            this.groupBox_Message.PerformLayout();
            this.groupBox_Settings.ResumeLayout(false);
            this.groupBox_Settings.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.Run(new MainForm());
        }


        /// <summary>
        ///  Initialize and Terminate the IDI DLL Wrapper
        /// </summary>
        /// 
        private void MainForm_Load(object sender, EventArgs e)
        {
            Itworks.Idworks.IslWrapper.DeviceInfo[] deviceInfo = null;
            sqlcnn = ketNoi.GetConn();

            // ISL is initialized only for device discovery and is terminated in the finally block,
            // even when listing throws.
            Itworks.Idworks.IslWrapper.IslApi.Initialize();
            try
            {
                if (Itworks.Idworks.IslWrapper.IslApi.SearchDevices() == IslResultTypes.ISL_OK)
                {
                    int nDevice = 0;
                    Itworks.Idworks.IslWrapper.IslApi.GetDeviceCount(ref nDevice);
                    // The list is read only when at least one device is found; otherwise the combo
                    // box keeps no items, and its empty Text is what the later OpenDevice calls
                    // receive.
                    if (nDevice > 0 && Itworks.Idworks.IslWrapper.IslApi.GetDeviceList(ref deviceInfo, nDevice) == IslResultTypes.ISL_OK)
                    {
                        comboBox_SensorType.Items.Clear();
                        for (int i = 0; i < nDevice; i++)
                        {
                            comboBox_SensorType.Items.Add(Convert.ToString(deviceInfo[i].SensorID));
                        }
                        // Selecting the first entry puts its sensor ID into
                        // comboBox_SensorType.Text, which every open, close and database call in
                        // this form uses.
                        comboBox_SensorType.SelectedIndex = 0;
                    }
                }
            }
            finally
            {
                Itworks.Idworks.IslWrapper.IslApi.Terminate();
            }
            // IDI and FPE are terminated here, before any handle exists; both are initialized
            // later by the button handlers.
            Itworks.Idworks.IdiWrapper.IdiApi.Terminate();
            Itworks.Idworks.FpeWrapper.FpeApi.Terminate();
        }

        private void button_InitIdiOpen_Click(object sender, System.EventArgs e)
        {
            IdiResultTypes idiResult;
            // Initialize fills nSensor. If it leaves nSensor at zero, the open step below is
            // skipped and only the result is logged. A later click after a failed open reuses the
            // existing handle.
            if (nSensor == 0)
            {
                idiResult = Itworks.Idworks.IdiWrapper.IdiApi.Initialize(ref nSensor);
                ShowMessage(StringResources.Initialize + StringResources.Colon + Convert.ToString(idiResult));
            }
            if (nSensor != 0)
            {
                idiResult = Itworks.Idworks.IdiWrapper.IdiApi.OpenDevice(nSensor, (SensorTypes.M60), comboBox_SensorType.Text, textBox_KeyCode.Text, textBox_OemInfo.Text);
                if (idiResult != IdiResultTypes.IDI_OK)
                {
                    ShowMessage(StringResources.OpenDevice + StringResources.Colon + ConvertIdiOrIslErrorToString(idiResult));
                }
                else
                {
                    ShowMessage(StringResources.OpenDevice);
                    // Handlers are registered only after a successful open; identification results
                    // and captured images then arrive through these callbacks.
                    Itworks.Idworks.IdiWrapper.IdentApi.SetIdentReceiveDataEventHandler(IdentReceiveData_EventHandler);
                    ShowMessage(StringResources.Initialize + StringResources.Colon + ConvertIdiOrIslErrorToString(idiResult));
                    Itworks.Idworks.IdiWrapper.ImageCaptureApi.setImageCaptureEventHandler(ImageCaptureEvent_Handler);
                    ShowMessage(StringResources.Initialize + StringResources.Colon + ConvertIdiOrIslErrorToString(idiResult));
                    // FpeHelper.LoadDatabase returns an IDI result, so the IDI overload formats
                    // it.
                    idiResult = FpeHelper.LoadDatabase(nSensor, comboBox_SensorType.Text);
                    ShowMessage(StringResources.LoadFpeDatabase + StringResources.Colon + ConvertIdiOrIslErrorToString(idiResult));
                    // Disabling this button prevents a second open of the same sensor, and
                    // enabling Databuild allows references to be pushed to it.
                    button_InitIdiOpen.Enabled = false;
                    button_Databuild.Enabled = true;
                    ShowMessage(StringResources.OpenDevice);
                }
            }
        }

        private void button_InitFpeOpen_Click(object sender, EventArgs e)
        {
            IdiResultTypes idiResult;
            FpeResultTypes fpeResult;
            if (nSensor != 0)
            {
                // The sensor database is unloaded and the IDI device is closed before FPE opens
                // the same sensor ID; both are restored at the end of this handler.
                FpeHelper.UnloadDatabase(nSensor, comboBox_SensorType.Text);
                Itworks.Idworks.IdiWrapper.IdiApi.CloseDevice(nSensor, (SensorTypes.M60), comboBox_SensorType.Text);
            }
            if (nProcessor == 0)
            {
                // nProcessor is reset to zero in the finally block below, so FPE is initialized
                // again on every enrollment.
                fpeResult = Itworks.Idworks.FpeWrapper.FpeApi.Initialize(ref nProcessor);
                ShowMessage("OPEN DEVICE: " + ConvertIdiOrIslErrorToString(fpeResult));
            }
            if (nProcessor != 0)
            {
                try
                {
                    fpeResult = Itworks.Idworks.FpeWrapper.FpeApi.OpenDevice(nProcessor, (SensorTypes.M60), comboBox_SensorType.Text, textBox_KeyCode.Text, textBox_OemInfo.Text);
                    if (fpeResult != FpeResultTypes.FPE_OK)
                    {
                        ShowMessage(StringResources.OpenDevice + StringResources.Colon + ConvertIdiOrIslErrorToString(fpeResult));
                    }
                    else
                    {
                        ShowMessage(StringResources.OpenDevice);

                        // The buffer has the engine's full template size. FpeExtract fills it, and
                        // the code treats the returned qualityScore as the number of valid bytes
                        // to save.
                        byte[] fingerData = new byte[FpeApi.FpeGetSizeOfFingerprintData()];
                        for (int i = 0; i < FpeApi.FpeGetSizeOfFingerprintData(); i++)
                        {
                            fingerData[i] = 0;
                        }

                        uint qualityScore = 0;
                        int indexingvalue = 0;
                        // Finger index 0 is passed to the extraction and is stored with the
                        // template.
                        int fingerIndex = 0;

                        fpeResult = FpeApi.FpeExtract(nProcessor, fingerIndex, fingerData, FpeApi.FpeGetSizeOfFingerprintData(), ref qualityScore, ref indexingvalue);

                        if (fpeResult != FpeResultTypes.FPE_OK)
                        {
                            ShowMessage("FPE EXTRACT: " + ConvertIdiOrIslErrorToString(fpeResult));
                        }
                        else if (qualityScore > 0)
                        {
                            // chosen is true only when the dialog closes with OK. An exception
                            // while showing the dialog is reported and leaves chosen false, so
                            // nothing is saved.
                            bool chosen = false;
                            try
                            {
                                frmlaydulieunhanvien frm = new frmlaydulieunhanvien();
                                // The dialog passes the chosen employee number back through this
                                // delegate, which sets input_id.
                                frm.GetData = new frmlaydulieunhanvien.GetString(GetMaNhanVien);
                                DialogResult dlg = frm.ShowDialog();
                                chosen = dlg == DialogResult.OK;


                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message, "Cập nhật quản trị");
                            }
                            if (chosen)
                            {
                                DataSet ds = new DataSet();
                                SqlDataAdapter da = new SqlDataAdapter();
                                SqlCommandBuilder builder = new SqlCommandBuilder(da);
                                // Filling from this command gives the DataSet a table whose schema
                                // the new row follows. The command builder derives from it the
                                // insert that da.Update runs.
                                da.SelectCommand = new SqlCommand("Dang_Ky_hinh_anh", sqlcnn);
                                da.Fill(ds);
                                DataRow dr = ds.Tables[0].NewRow();
                                String s = "";
                                // Only the first qualityScore bytes are kept, and each is also
                                // appended as two hex digits to s for the log. For example, a
                                // qualityScore of 300 gives a 300-byte template and a
                                // 600-character string.
                                byte[] bytes = new byte[qualityScore];
                                for (int i = 0; i < qualityScore; i++)
                                {
                                    bytes[i] = fingerData[i];
                                    s += bytes[i].ToString("X2");
                                }
                                WriteFingerprintRow(input_id, fingerIndex, indexingvalue, bytes, dr);
                                ds.Tables[0].Rows.Add(dr);

                                // Update inserts the single added row into the database.
                                da.Update(ds);

                                FingerprintInfo refFinger = new FingerprintInfo();
                                refFinger.Tag = input_id;
                                refFinger.FingerIndex = fingerIndex;
                                refFinger.IndexingValue = indexingvalue;
                                refFinger.FingerData = bytes;
                                // The template is also registered with the sensor straight away,
                                // so it can be identified without reloading the whole database.
                                idiResult = IdentApi.SetRefFingerprint(nSensor, refFinger);
                                ShowMessage(StringResources.inputID + refFinger.Tag);
                                ShowMessage(StringResources.indexingvalue + Convert.ToString(refFinger.IndexingValue));
                                ShowMessage(StringResources.numSizeOfFingerprintData + qualityScore);
                                ShowMessage(StringResources.bytes + s);
                            }
                        }
                    }
                }
                finally
                {
                    // Closing the device and zeroing the handle runs even when extraction or
                    // saving throws, leaving FPE ready for a fresh Initialize on the next click.
                    fpeResult = Itworks.Idworks.FpeWrapper.FpeApi.CloseDevice(nProcessor);
                    nProcessor = 0;
                }
            }
            if (nSensor != 0)
            {
                // Whenever an IDI handle exists, the sensor is reopened and its database reloaded,
                // whatever the enrollment outcome.
                idiResult = Itworks.Idworks.IdiWrapper.IdiApi.OpenDevice(nSensor, (SensorTypes.M60), comboBox_SensorType.Text, textBox_KeyCode.Text, textBox_OemInfo.Text);
                idiResult = FpeHelper.LoadDatabase(nSensor, comboBox_SensorType.Text);
                ShowMessage(StringResources.LoadFpeDatabase + StringResources.Colon + ConvertIdiOrIslErrorToString(idiResult));
            }
        }

        public void GetMaNhanVien(string maNhanVien)
        {
            // int.Parse throws on empty or non-numeric text; in that case input_id keeps its
            // previous value.
            input_id = int.Parse(maNhanVien);
        }

        // Databuild

        private void button_Databuild_Click(object sender, EventArgs e)
        {
            IdiResultTypes idiResult;
            // Any pending image capture on the sensor is cancelled before the references are
            // rebuilt.
            idiResult = ImageCaptureApi.CancelImageCapture(nSensor);
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter("Select MaNhanVien, HinhAnh from hinh_anh", sqlcnn);
            SqlCommandBuilder builder = new SqlCommandBuilder(da);
            da.Fill(ds);
            // Each stored row becomes one reference fingerprint. An empty table registers none but
            // still logs DatabaseLoaded.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                FingerprintInfo FpInfo = new FingerprintInfo();
                ReadFingerprintRow(dr, FpInfo);
                idiResult = IdentApi.SetRefFingerprint(nSensor, FpInfo);
            }
            ShowMessage(StringResources.DatabaseLoaded);

        }


        private void IdentReceiveData_EventHandler(IdentEventArgs Evt)
        {
            ShowMessage(StringResources.IdentResult);
            ShowMessage(StringResources.SensorID + Evt.IdentMessage.SensorInfo.SensorID);
            // MsgID 0 is a match and 1 is a non-match; any other ID is logged only through the
            // surrounding IdentResult lines.
            switch (Evt.IdentMessage.MsgID)
            {
                case 0:
                    ShowMessage(StringResources.GoodIdent + Evt.IdentMessage.Tag + StringResources.SCORE + Convert.ToString(Evt.IdentMessage.QualityScore));
                    // Setting the tag fires textBox_UserTag_TextChanged, which looks the tag up
                    // and updates label_Status.
                    textBox_UserTag.Text = Evt.IdentMessage.Tag;
                    break;
                case 1:
                    ShowMessage(StringResources.BadIdent);
                    // Clearing the tag also fires TextChanged, but the empty check there skips the
                    // lookup, so label_Status is set here instead.
                    textBox_UserTag.Text = "";
                    label_Status.Text = StringResources.Ok;
                    break;
            }
            ShowMessage(StringResources.IdentResult);

        }

        private void ImageCaptureEvent_Handler(ImageCaptureEventArgs Evt)
        {
            // Replaces the preview with each captured image, and Refresh repaints it at once.
            this.pictureBox1.Image = Evt.FingerImage;
            this.pictureBox1.Refresh();
        }
        /// <summary>
        /// Column names come from StringResources, and the template bytes are stored as one binary
        /// value in the row.
        /// </summary>
        private void WriteFingerprintRow(int input_id, int fingerIndex, int indexingvalue, byte[] bytes, DataRow dr)
        {
            dr[StringResources.DP_TAG] = input_id;
            dr[StringResources.FingerIndex] = fingerIndex;
            dr[StringResources.IndexingValue] = indexingvalue;
            dr[StringResources.FingerData] = bytes;
        }

        /// <summary>
        /// Tag has no fallback, so a null or non-numeric tag throws and stops Databuild. Finger
        /// index and indexing value fall back to 0, for example when the column holds DBNull, which
        /// Convert.ToInt32 rejects, or when the column is absent from the select.
        /// </summary>
        private void ReadFingerprintRow(DataRow dr, FingerprintInfo FpInfo)
        {
            FpInfo.Tag = Convert.ToInt32(dr[StringResources.DP_TAG]);
            try
            {
                FpInfo.FingerIndex = Convert.ToInt32(dr[StringResources.FingerIndex]);
            }
            catch
            {
                FpInfo.FingerIndex = 0;
            }
            try
            {
                FpInfo.IndexingValue = Convert.ToInt32(dr[StringResources.IndexingValue]);
            }
            catch
            {
                FpInfo.IndexingValue = 0;
            }

            FpInfo.FingerData = dr[StringResources.FingerData];
        }


        /// <summary>
        /// Maps an IDI result to a log message; any code not listed falls through to UnknownError.
        /// </summary>
        private string ConvertIdiOrIslErrorToString(IdiResultTypes n)
        {
            string str = "";
            switch (n)
            {
                case IdiResultTypes.IDI_OK:
                    str = StringResources.Ok;
                    break;


                case IdiResultTypes.IDI_ERR_CAPTURE_CANCELED:
                    str = StringResources.CaptureCanceled;
                    break;

                case IdiResultTypes.IDI_ERR_GENERIC:
                    str = StringResources.GenericError;
                    break;
                case IdiResultTypes.IDI_ERR_INITIALIZED:
                    str = StringResources.InitializationError;
                    break;

                case IdiResultTypes.IDI_ERR_INSUFFICIENT_BUFFER:
                    str = StringResources.InsufficientBuffer;
                    break;

                case IdiResultTypes.IDI_ERR_INVALID_COMPANY_INFO:
                    str = StringResources.InvalidCompanyInfo;
                    break;

                case IdiResultTypes.IDI_ERR_INVALID_DEVICE:
                    str = StringResources.InvalidDevice;
                    break;

                case IdiResultTypes.IDI_ERR_INVALID_DEVICE_HANDLE:
                    str = StringResources.InvalidDeviceHandle;
                    break;

                case IdiResultTypes.IDI_ERR_INVALID_LICENSE:
                    str = StringResources.InvalidLicense;
                    break;

                case IdiResultTypes.IDI_ERR_INVALID_PARAMETER:
                    str = StringResources.InvalidParameter;
                    break;

                case IdiResultTypes.IDI_ERR_PROBLEM_LICENSE_NUMBER:
                    str = StringResources.ProblemLicenseNumber;
                    break;

                default:
                    str = StringResources.UnknownError;
                    break;
            }
            return str;
        }

        /// <summary>
        /// Same mapping for FPE results, written as an if chain; codes not listed give
        /// UnknownError.
        /// </summary>
        private string ConvertIdiOrIslErrorToString(FpeResultTypes n)
        {
            string str = "";
            if (n == FpeResultTypes.FPE_OK)
            {
                str = StringResources.Ok;

            }
            else if (n == FpeResultTypes.FPE_ERR_CAPTURE_CANCELED)
            {
                str = StringResources.CaptureCanceled;
            }
            else if (n == FpeResultTypes.FPE_ERR_EXTRACT_UNSUCCESSFUL)
            {
                str = StringResources.ExtractUnsuccessful;

            }
            else if (n == FpeResultTypes.FPE_ERR_GENERIC)
            {
                str = StringResources.GenericError;

            }
            else if (n == FpeResultTypes.FPE_ERR_INVALID_DEVICE_HANDLE)
            {
                str = StringResources.InvalidDeviceHandle;

            }
            else if (n == FpeResultTypes.FPE_ERR_INVALID_PARAMETER)
            {
                str = StringResources.InvalidParameter;
            }
            else
            {
                str = StringResources.UnknownError;
            }
            return str;
        }
        /// <summary>
        /// ISL overload: only OK, generic and initialization errors have their own text.
        /// </summary>
        private string ConvertIdiOrIslErrorToString(IslResultTypes n)
        {
            string str = "";
            switch (n)
            {
                case IslResultTypes.ISL_OK:
                    str = StringResources.Ok;
                    break;
                case IslResultTypes.ISL_ERR_GENERIC:
                    str = StringResources.GenericError;
                    break;

                case IslResultTypes.ISL_ERR_INITIALIZED:
                    str = StringResources.InitializationError;
                    break;

                default:
                    str = StringResources.UnknownError;
                    break;
            }
            return str;
        }


        /// <summary>
        /// Appends the message and a CRLF to the log, then moves the caret to the end and scrolls
        /// so the newest line is visible. This also takes focus from the current control.
        /// </summary>
        private void ShowMessage(string Message)
        {
            TextBox OutBox = logTextBox;
            OutBox.Text += Message;
            OutBox.Text += "\r\n";
            OutBox.Focus();
            OutBox.SelectionStart = OutBox.Text.Length;
            OutBox.SelectionLength = 0;
            OutBox.ScrollToCaret();
        }

        private void textBox_UserTag_TextChanged(object sender, EventArgs e)
        {
            if (this.textBox_UserTag.Text != "")
            {

                // Single quotes in the tag are doubled so that it stays inside the quoted SQL
                // literal built from selectFilter and quote; for example, O'Neil becomes O''Neil.
                String input = StringResources.selectFilter + textBox_UserTag.Text.Replace("'", "''") + StringResources.quote;
                DataTable dt = DatabaseHelper.SelectCommand(ketNoi, input);
                if (dt.Rows.Count > 0)
                {
                    // Shows column 1 of the first matching row; with no match, the label keeps its
                    // previous text.
                    label_Status.Text = StringResources.DongY + Convert.ToString(dt.Rows[0][1]);
                }
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

    }
}
