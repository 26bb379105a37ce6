/*
 * Drives the program's main window end to end with xUnit. A static background STA thread runs a
 * message loop that owns every control. A SQL server host is started once on a fresh database
 * file, on the port taken from the program's own connection string. Each test builds a new window
 * on that thread and points the sensor at its own temp file, and writing bytes to that file
 * presents a finger. Clicks are posted with BeginInvoke so the test thread can poll the log,
 * status and control state while handlers run. Tests run one at a time because they share the UI
 * thread, the sensor's static licence flag and the database.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CauHinhSerVer_version2;
using DLLsSampleCSharp;
using Itworks.Idworks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The program's window on a UI thread of its own, the sensor stand-in and SQL Server's stand-in on a fresh
// database as its hosts; every job is driven through the window's buttons, tag box, log box and status label.
public class MainFormTests : IDisposable
{
    static readonly Control ui = StartUiThread();
    static readonly string connectionString = StartSqlServer();
    /// <summary>
    /// Shared employee-id counter; the first call to NewEmployee yields 1, so every test inserts a
    /// distinct MaNhanVien into the one database kept for the whole run.
    /// </summary>
    static int lastEmployee;

    readonly string finger = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".finger");
    /// <summary>
    /// Two 16-byte Guids give 32 bytes, matching the "Size of fingerprint data: 32" that the enroll
    /// test expects.
    /// </summary>
    readonly byte[] fingerBytes = Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray();
    readonly MainForm form;

    public MainFormTests()
    {
        // The finger file is not created here; it exists only once a test writes it, which is what
        // the no-finger enroll test relies on.
        Environment.SetEnvironmentVariable("IDWORKS_FINGER", finger);
        // Set again for every test because the licence test sets this static flag to false.
        Sensor.LicenceAcceptedByTest = true;
        // Created and shown on the UI thread, so the window's handle and handlers belong to that
        // thread's message loop.
        form = On(() => { MainForm f = new MainForm(); f.Show(); return f; });
    }

    public void Dispose()
    {
        On(() => { form.Dispose(); return 0; });
        // File.Delete does nothing when the test never wrote the file.
        File.Delete(finger);
    }

    static Control StartUiThread()
    {
        Control control = null;
        ManualResetEvent ready = new ManualResetEvent(false);
        // Reading Handle forces the handle to be created on this thread, so Invoke on the returned
        // control runs here. Application.Run then keeps the loop alive with no main form, and
        // IsBackground lets the process exit.
        Thread thread = new Thread(() => { control = new Control(); IntPtr handle = control.Handle; ready.Set(); Application.Run(); }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // Blocks until the handle exists, since Invoke on a control with no handle throws.
        ready.WaitOne();
        return control;
    }

    static string StartSqlServer()
    {
        string connection = new clsKetNoi().GetConn().ConnectionString;
        // DataSource has the form "host,port", so "localhost,1433" gives "1433"; a value with no
        // comma throws here.
        string port = new SqlConnectionStringBuilder(connection).DataSource.Split(',')[1];
        string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        // Not awaited; Sql retries opening until the server accepts connections.
        new Thread(() => SqlServer.Program.Main(new[] { port, database, "schema.sql" })) { IsBackground = true }.Start();
        return connection;
    }

    static object Sql(string sql, params object[] values)
    {
        using (SqlConnection conn = new SqlConnection(connectionString))
        {
            // The stand-in may still be starting: only opening the connection is tried again.
            for (int tries = 0; conn.State != System.Data.ConnectionState.Open; tries++)
            {
                // The filter turns false once tries reaches 50, so the 51st failure propagates
                // after about ten seconds of 200 ms sleeps.
                try { conn.Open(); }
                catch (SqlException) when (tries < 50) { Thread.Sleep(200); }
            }
            SqlCommand command = new SqlCommand(sql, conn);
            // Values are bound by position as @p0, @p1 and so on, matching the names in the SQL
            // text.
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
            // Returns the first column of the first row, or null when there is none; callers use
            // it for counts and the stored blob.
            return command.ExecuteScalar();
        }
    }

    static string NewEmployee(string name)
    {
        int id = Interlocked.Increment(ref lastEmployee);
        Sql("INSERT INTO NhanVien (MaNhanVien, HoTen) VALUES (@p0, @p1)", id, name);
        return id.ToString();
    }

    static T On<T>(Func<T> action)
    {
        // Blocks until the delegate has run on the UI thread and rethrows its exception on the
        // test thread.
        return (T)ui.Invoke(action);
    }

    T Control<T>(string name, Form parent = null) where T : Control
    {
        // Searches nested controls of the given form, or of the main window; [0] throws when no
        // control has that name.
        return (T)(parent ?? form).Controls.Find(name, true)[0];
    }

    string Log { get { return On(() => Control<TextBox>("logTextBox").Text); } }

    string Status { get { return On(() => Control<Label>("label_Status").Text); } }

    void Click(string button)
    {
        // BeginInvoke rather than Invoke, so a handler that opens a modal dialog does not block
        // the test thread; callers then poll.
        ui.BeginInvoke((Action)(() => Control<Button>(button).PerformClick()));
    }

    /// <summary>
    /// Polls every 50 ms for up to 20 seconds until probe returns a non-default value: not false
    /// for bool, not null for references. The timeout message is built only on failure.
    /// </summary>
    static T WaitFor<T>(Func<T> probe, Func<string> what)
    {
        for (DateTime until = DateTime.Now.AddSeconds(20); ; Thread.Sleep(50))
        {
            T value = probe();
            if (!Equals(value, default(T))) return value;
            if (DateTime.Now > until) throw new TimeoutException(what());
        }
    }

    void WaitForLog(string text)
    {
        WaitFor(() => Log.Contains(text), () => "not logged: " + text + "\n" + Log);
    }

    void OpenSensor()
    {
        Click("button_InitIdiOpen");
        WaitFor(() => On(() => Control<Button>("button_Databuild").Enabled), () => Log);
    }

    frmlaydulieunhanvien EnrollDialog()
    {
        Click("button_InitFpeOpen");
        // Waits until the dialog is visible and its employee list is filled, so callers can select
        // an item and click in it.
        return WaitFor(() => On(() => Application.OpenForms.OfType<frmlaydulieunhanvien>().FirstOrDefault(
            d => d.Visible && Control<ListView>("listView_NhanVien", d).Items.Count > 0)), () => Log);
    }

    [Fact]
    public void Start_ListsTheSensorFromTheDeviceSearch()
    {
        Assert.Equal(Sensor.SensorID, On(() => Control<ComboBox>("comboBox_SensorType").Text));
    }

    [Fact]
    public void OpenSensorAndEnroll_WithoutTheLicence_LogTheRefusal_AndAnUnknownSensorIsInvalid()
    {
        Sensor.LicenceAcceptedByTest = false;
        Click("button_InitIdiOpen");
        WaitForLog("Initialize: IDI_OK\r\nOpen device: Invalid licence");
        Assert.False(On(() => Control<Button>("button_Databuild").Enabled));

        Click("button_InitFpeOpen");
        WaitForLog("Open device: Unknown error\r\nLoad FPE database");
        Assert.Empty(On(() => Application.OpenForms.OfType<frmlaydulieunhanvien>().ToList()));

        // Text differs from the sensor id the device search listed.
        On(() => Control<ComboBox>("comboBox_SensorType").Text = "M60-999999");
        Click("button_InitIdiOpen");
        WaitForLog("Open device: Invalid device");
    }

    [Fact]
    public void OpenSensor_EnablesLoadDatabase()
    {
        OpenSensor();
        Assert.Contains("Load FPE database: Ready", Log);
        Assert.False(On(() => Control<Button>("button_InitIdiOpen").Enabled));
    }

    [Fact]
    public void NewFinger_ShowsItsImage_AndWithNoReference_IsABadIdent()
    {
        OpenSensor();
        File.WriteAllBytes(finger, fingerBytes);
        WaitForLog("Bad ident: no matching fingerprint");
        Assert.NotNull(On(() => Control<PictureBox>("pictureBox1").Image));
        Assert.Equal("", On(() => Control<TextBox>("textBox_UserTag").Text));
        Assert.Equal("Ready", Status);
    }

    [Fact]
    public void TypingATag_ShowsTheEmployeesName_AndAnUnknownTagLeavesTheLabel()
    {
        string id = NewEmployee("Tran Thi B");
        On(() => Control<TextBox>("textBox_UserTag").Text = id);
        Assert.Equal("Accepted: Tran Thi B", Status);
        On(() => Control<TextBox>("textBox_UserTag").Text = "999999");
        // The unknown tag leaves the previous status text in place.
        Assert.Equal("Accepted: Tran Thi B", Status);
    }

    [Fact]
    public void Enroll_StoresTheChosenEmployeesFinger_AndTheSensorIdentifiesIt()
    {
        string id = NewEmployee("Le Van C");
        OpenSensor();
        File.WriteAllBytes(finger, fingerBytes);
        object before = Sql("SELECT COUNT(*) FROM hinh_anh");

        // OK with no employee chosen leaves the dialog open; Cancel then stores and registers nothing.
        frmlaydulieunhanvien dialog = EnrollDialog();
        On(() =>
        {
            Control<Button>("button_OK", dialog).PerformClick();
            Control<Button>("button_Cancel", dialog).PerformClick();
            return 0;
        });
        // Splitting on a text that occurs n times yields n+1 pieces, so 3 means "Load FPE
        // database" was logged twice: once on opening the sensor and once after the dialog closed.
        WaitFor(() => Log.Split(new[] { "Load FPE database" }, StringSplitOptions.None).Length == 3, () => Log);
        Assert.DoesNotContain("Employee id: ", Log);
        Assert.Equal(before, Sql("SELECT COUNT(*) FROM hinh_anh"));

        dialog = EnrollDialog();
        On(() =>
        {
            Control<ListView>("listView_NhanVien", dialog).Items.Cast<ListViewItem>().First(i => i.Text == id).Selected = true;
            Control<Button>("button_OK", dialog).PerformClick();
            return 0;
        });

        // The indexing value is the plain sum of the byte values; for example, bytes 0x01 and 0xFF
        // sum to 256.
        int indexingValue = fingerBytes.Sum(b => (int)b);
        // Bytes appear as uppercase two-digit hex with no separators, so 32 bytes give 64
        // characters.
        WaitForLog("Employee id: " + id + "\r\nIndexing value: " + indexingValue + "\r\nSize of fingerprint data: 32\r\nBytes: "
            + string.Concat(fingerBytes.Select(b => b.ToString("X2"))) + "\r\nLoad FPE database: Ready");
        Assert.Equal(fingerBytes, Sql("SELECT HinhAnh FROM hinh_anh WHERE MaNhanVien = @p0 AND FingerIndex = 0 AND IndexingValue = @p1", int.Parse(id), indexingValue));

        WaitForLog("Good ident, tag: " + id);
        Assert.Equal("Accepted: Le Van C", Status);
    }

    [Fact]
    public void Enroll_WithNoFinger_LogsTheExtractFailure_AndStoresNothing()
    {
        object before = Sql("SELECT COUNT(*) FROM hinh_anh");
        OpenSensor();
        Click("button_InitFpeOpen");
        WaitForLog("FPE EXTRACT: Fingerprint extraction unsuccessful\r\nLoad FPE database: Ready");
        Assert.Equal(before, Sql("SELECT COUNT(*) FROM hinh_anh"));
    }

    [Fact]
    public void LoadDatabase_HandsStoredFingersToTheSensor_WhichThenIdentifiesTheEmployee()
    {
        string id = NewEmployee("Pham Thi D");
        // Inserted before the sensor opens, so only the Databuild click hands this row to the
        // sensor.
        Sql("INSERT INTO hinh_anh (MaNhanVien, HinhAnh, FingerIndex, IndexingValue) VALUES (@p0, @p1, 0, 0)", int.Parse(id), fingerBytes);
        OpenSensor();
        Click("button_Databuild");
        WaitForLog("Database loaded");
        File.WriteAllBytes(finger, fingerBytes);
        WaitForLog("Good ident, tag: " + id);
        Assert.Equal(id, On(() => Control<TextBox>("textBox_UserTag").Text));
        Assert.Equal("Accepted: Pham Thi D", Status);
    }
}
