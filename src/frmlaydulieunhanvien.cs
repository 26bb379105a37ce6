/*
 * On load, fills a two-column list with the id and name of every row in NhanVien. OK or Enter
 * hands the selected row's id to the GetData delegate and sets DialogResult.OK, which ends a
 * ShowDialog call, while Cancel or Escape ends it with DialogResult.Cancel.
 */
using System;
using System.Data;
using System.Windows.Forms;

using CSharp;

namespace CauHinhSerVer_version2
{
    public class frmlaydulieunhanvien : Form
    {
        public delegate void GetString(string s);
        public GetString GetData;

        private System.Windows.Forms.ListView listView_NhanVien;
        private System.Windows.Forms.ColumnHeader columnHeader_MaNhanVien;
        private System.Windows.Forms.ColumnHeader columnHeader_HoTen;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;

        public frmlaydulieunhanvien()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.listView_NhanVien = new System.Windows.Forms.ListView();
            this.columnHeader_MaNhanVien = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_HoTen = new System.Windows.Forms.ColumnHeader();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView_NhanVien
            // 
            this.listView_NhanVien.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeader_MaNhanVien, this.columnHeader_HoTen });
            this.listView_NhanVien.FullRowSelect = true;
            this.listView_NhanVien.HideSelection = false;
            this.listView_NhanVien.Location = new System.Drawing.Point(8, 8);
            this.listView_NhanVien.MultiSelect = false;
            this.listView_NhanVien.Name = "listView_NhanVien";
            this.listView_NhanVien.Size = new System.Drawing.Size(304, 200);
            this.listView_NhanVien.TabIndex = 0;
            this.listView_NhanVien.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader_MaNhanVien
            // 
            this.columnHeader_MaNhanVien.Text = "Employee id";
            this.columnHeader_MaNhanVien.Width = 90;
            // 
            // columnHeader_HoTen
            // 
            this.columnHeader_HoTen.Text = "Name";
            this.columnHeader_HoTen.Width = 200;
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(152, 216);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 1;
            this.button_OK.Text = "OK";
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(237, 216);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 2;
            this.button_Cancel.Text = "Cancel";
            // 
            // frmlaydulieunhanvien
            // 
            this.AcceptButton = this.button_OK;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(320, 248);
            this.Controls.Add(this.listView_NhanVien);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmlaydulieunhanvien";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Choose employee";
            this.Load += new System.EventHandler(this.frmlaydulieunhanvien_Load);
            this.ResumeLayout(false);
        }

        private void frmlaydulieunhanvien_Load(object sender, EventArgs e)
        {
            DataTable dt = DatabaseHelper.SelectCommand(new clsKetNoi(), "SELECT MaNhanVien, HoTen FROM NhanVien");
            foreach (DataRow dr in dt.Rows)
            {
                listView_NhanVien.Items.Add(Convert.ToString(dr[0])).SubItems.Add(Convert.ToString(dr[1]));
            }
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // With no row selected or no GetData delegate set, OK does nothing and the dialog
            // stays open.
            if (listView_NhanVien.SelectedItems.Count > 0 && GetData != null)
            {
                GetData(listView_NhanVien.SelectedItems[0].Text);
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }
    }
}
