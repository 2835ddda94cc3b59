using System.Diagnostics;
using System.Text;
using Backend;

namespace Pilot.Tests.Harness;

/// <summary>
/// A driver with a phone: the backend stand-in in-process on a free loopback port, and the start
/// program (stubs/Device) as a child process with its own data folder, driven by its commands.
/// </summary>
public sealed class Driver : IAsyncDisposable
{
    private readonly Process _phone;
    private readonly string _dataDir;
    private readonly StringBuilder _errors = new();

    public BackendHost Backend { get; }

    /// <summary>Everything the phone printed so far, for failure messages.</summary>
    public StringBuilder Transcript { get; } = new();

    private Driver(BackendHost backend, Process phone, string dataDir)
    {
        Backend = backend;
        _phone = phone;
        _dataDir = dataDir;
    }

    public static async Task<Driver> StartAsync(IDictionary<string, string> device = null, string dataDir = null, BackendHost backend = null)
    {
        backend ??= await BackendHost.StartAsync();
        dataDir ??= Directory.CreateTempSubdirectory("pilot-phone-").FullName;
        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Device.dll")}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        start.Environment["PILOT_IDENTITY_URL"] = backend.Url;
        start.Environment["PILOT_CONNECT_URL"] = backend.Url;
        start.Environment["PILOT_DEV_API_URL"] = backend.Url;
        start.Environment["DEVICE_DATA_DIR"] = dataDir;
        foreach (var (name, value) in device ?? new Dictionary<string, string>())
        {
            start.Environment[name] = value;
        }
        var phone = Process.Start(start);
        var driver = new Driver(backend, phone, dataDir);
        phone.ErrorDataReceived += (_, e) => { lock (driver._errors) driver._errors.AppendLine(e.Data); };
        phone.BeginErrorReadLine();
        driver.ReadAnswer();
        return driver;
    }

    /// <summary>Runs one phone command and returns what the phone printed for it.</summary>
    public string Run(string command)
    {
        Transcript.AppendLine("$ " + command);
        _phone.StandardInput.WriteLine(command);
        _phone.StandardInput.Flush();
        return ReadAnswer();
    }

    private string ReadAnswer()
    {
        var answer = new StringBuilder();
        var read = Task.Run(() =>
        {
            string line;
            while ((line = _phone.StandardOutput.ReadLine()) != null && line != "---")
            {
                answer.AppendLine(line);
            }
        });
        if (!read.Wait(TimeSpan.FromSeconds(60)))
        {
            throw new TimeoutException($"the phone did not answer\n{Transcript}\n{answer}\nstderr:\n{_errors}");
        }
        Transcript.Append(answer);
        // An exception that escaped on the phone's main thread would stop the app on a phone.
        if (answer.ToString().Contains("crash: "))
        {
            throw new InvalidOperationException($"the app crashed\n{Transcript}");
        }
        return answer.ToString();
    }

    /// <summary>Repeats a command (the screen by default) until its answer satisfies the condition.</summary>
    public string WaitFor(Func<string, bool> condition, string command = "screen", int seconds = 20)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        var answer = Run(command);
        while (!condition(answer))
        {
            if (DateTime.UtcNow > until)
            {
                throw new TimeoutException($"condition not met after {seconds} s\n{Transcript}");
            }
            Thread.Sleep(200);
            answer = Run("screen");
        }
        return answer;
    }

    public string WaitForText(string text, int seconds = 20) => WaitFor(s => s.Contains(text), seconds: seconds);

    /// <summary>One line typed at the dispatcher's console.</summary>
    public string Console(string line) => Backend.Console(line);

    /// <summary>Reads the backend's state under its lock.</summary>
    public T State<T>(Func<BackendState, T> read)
    {
        lock (Backend.State.Gate) return read(Backend.State);
    }

    /// <summary>
    /// Registers the phone through the register screen, as a new driver does; returns the new
    /// device's app key once the pending-activation screen shows.
    /// </summary>
    public string Register(string cab = "CT-01", string car = "CT 01 ABC")
    {
        WaitForText("retryButton");
        Run($"type cabLicenseText {cab}");
        Run($"type carLicenseText {car}");
        Run("tap retryButton");
        WaitForText("shortCodeTextView");
        return State(s => s.Devices.Last().AppKey);
    }

    /// <summary>
    /// Registers, turns the given option flags on and activates the device at the console, and
    /// re-queries from the pending screen until home shows; returns the device's app key.
    /// </summary>
    public string RegisterAndActivate(string cab = "CT-01", string car = "CT 01 ABC", params string[] flags)
    {
        var appKey = Register(cab, car);
        foreach (var flag in flags)
        {
            Console($"set {appKey} {flag} true");
        }
        Console($"activate {appKey}");
        ReQueryUntil("ordersList");
        return appKey;
    }

    /// <summary>
    /// Taps "Reverifică" until the screen shows the text, as a driver does again when a check
    /// times out on a busy phone and the screen stays; at most the given taps, each given its seconds.
    /// </summary>
    public string ReQueryUntil(string text, int taps = 3, int seconds = 10)
    {
        for (var tap = 1; ; tap++)
        {
            try
            {
                return WaitFor(s => s.Contains(text), "menu menu_re_query", seconds);
            }
            catch (TimeoutException) when (tap < taps) { }
        }
    }

    /// <summary>
    /// The driver quits the app and starts it again on the same phone data and backend, with the
    /// given device settings; the new driver owns the backend and the data folder from then on.
    /// </summary>
    public Task<Driver> RelaunchAsync(IDictionary<string, string> device = null)
    {
        Run("quit");
        _phone.WaitForExit(10000);
        _handedOn = true;
        return StartAsync(device, _dataDir, Backend);
    }

    private bool _handedOn;

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (!_phone.HasExited)
            {
                _phone.StandardInput.WriteLine("quit");
                _phone.StandardInput.Flush();
                if (!_phone.WaitForExit(5000)) _phone.Kill(true);
            }
        }
        catch (InvalidOperationException) { }
        _phone.Dispose();
        if (_handedOn) return;
        await Backend.DisposeAsync();
        try { Directory.Delete(_dataDir, true); } catch (IOException) { }
    }
}
