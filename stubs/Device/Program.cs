// Stand-in for the Android device: see Phone.cs. Reads one event a line; "quit" lets the app sleep.
using AndroidDevice;

var screen = Console.Out;
Console.SetOut(Console.Error); // what the app writes goes to the device's log
var phone = new Phone(Environment.GetEnvironmentVariable("BRAREVIA_DEVICE_DIR") ?? Path.Combine(AppContext.BaseDirectory, "device"));
screen.Write(phone.Launch());
string? line;
while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
    if (line != "")
        screen.Write(phone.Do(line));
phone.Quit();
