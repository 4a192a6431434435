using System.Diagnostics;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrareVia.Tests;

// The Master stand-in, started on its own copy of the data file.
public sealed class Master : IDisposable
{
    /// <summary>
    /// The process reads this file on every request, so edits made by the tests show on the
    /// device's next call to the Master.
    /// </summary>
    public readonly string DataPath = Path.GetTempFileName();
    Process process = null!;

    public Master()
    {
        // GetTempFileName leaves an empty file, so it must be filled from data.json before the
        // process starts reading it.
        Reset();
        Start();
    }

    public void Start()
    {
        process = Device.Run("BrareViaMaster.dll", "BRAREVIA_MASTER_DATA", DataPath);
        // Blocks until the process prints its start line, which Master.Main writes only after both
        // listeners are running, so requests sent after Start reach it.
        process.StandardOutput.ReadLine();
    }

    /// <summary>
    /// Overwrites the file in place; the running process picks up the copy on its next request, so
    /// no restart is needed.
    /// </summary>
    public void Reset() => File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), DataPath, true);

    public JsonObject Data => JsonNode.Parse(File.ReadAllText(DataPath))!.AsObject();

    public JsonNode Call(string id) => Call(Data, id);

    static JsonNode Call(JsonObject data, string id) => data["calls"]!.AsArray().First(c => c!["id"]!.ToString() == id)!;

    public void Edit(Action<JsonObject> change)
    {
        var data = Data;
        change(data);
        File.WriteAllText(DataPath, data.ToJsonString());
    }

    // What the device shows when the Master is down: it is stopped for the event and started again.
    public string WhileDown(Func<string> action)
    {
        // The finally block restarts the process even when action or an assertion inside it
        // throws, so later tests still find a running Master.
        Dispose();
        try
        {
            return action();
        }
        finally
        {
            Start();
        }
    }

    public void EditCall(string id, Action<JsonNode> change) => Edit(data => change(Call(data, id)));

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}

// The device stand-in, started as a new user starts the app; Do sends one event and returns the screen.
public sealed class Device : IDisposable
{
    public readonly string Folder;
    readonly Process process;

    public Device(string? folder = null)
    {
        // Passing the Folder of an earlier device starts on that device's stored state, which is
        // how a relaunch is simulated.
        Folder = folder ?? Directory.CreateTempSubdirectory().FullName;
        process = Run("Device.dll", "BRAREVIA_DEVICE_DIR", Folder);
        // Consumes the launch screen, so the first Do returns the screen after its own event and
        // not the startup one.
        Screen = Read();
    }

    public string Screen { get; private set; }

    public static Device LoggedIn()
    {
        var device = new Device();
        device.Do("type txtLoginCode 1234");
        device.Do("tap cmdLogin");
        return device;
    }

    public string Do(string line)
    {
        process.StandardInput.WriteLine(line);
        // Each event sent is paired with exactly one Read; output that contained an empty line
        // would end the screen early and leave the rest for the next Do.
        return Screen = Read();
    }

    string Read()
    {
        var screen = new StringBuilder();
        // Stops at the first empty line, or at end of output when ReadLine gives null.
        for (var line = process.StandardOutput.ReadLine(); !string.IsNullOrEmpty(line); line = process.StandardOutput.ReadLine())
            screen.AppendLine(line);
        return screen.ToString();
    }

    public void Dispose()
    {
        // quit ends the device's read loop so that the process exits on its own; WaitForExit then
        // blocks until it has.
        process.StandardInput.WriteLine("quit");
        process.WaitForExit();
    }

    public static Process Run(string program, string setting, string value)
    {
        var start = new ProcessStartInfo("dotnet", program) { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
        start.Environment[setting] = value;
        return Process.Start(start)!;
    }

    public static void WaitFor(Func<bool> condition)
    {
        // Polls up to 50 times at 100 ms, about 5 seconds, then checks once more so that a
        // condition that never holds fails the test.
        for (var i = 0; i < 50 && !condition(); i++)
            Thread.Sleep(100);
        Assert.True(condition());
    }
}
